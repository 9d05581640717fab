using ObtaNo.IO;


namespace ObtaNo.Devices
{
	class DPadStateWrapper : BMExternalisable
	{
		private DPadState state;


		/**
		 * constructor
		 */
		public DPadStateWrapper()
		{ }


		/**
		 * write this message to the output stream
		 */
		public void WriteExternal(BMStream output)
		{
			// Casting to short keeps only the low 16 bits, so values beyond -32768..32767 wrap,
			// e.g. 40000 arrives as -25536.
			output.WriteShort((short) state.horizontal);
			output.WriteShort((short) state.vertical);
		}


		/**
		 * read this message back in from the input stream
		 */
		public void ReadExternal(BMStream input)
		{
			// Fields must be read in the same order WriteExternal writes them: horizontal first,
			// then vertical.
			state.horizontal = input.ReadShort();
			state.vertical = input.ReadShort();
		}

		/**
		 * get the state
		 */
		public DPadState GetState()
		{
			return state;
		}

	}
}
