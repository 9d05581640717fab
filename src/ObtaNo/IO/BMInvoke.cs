namespace ObtaNo.IO
{
	/// <summary>
	/// A remote method call: id, method, return method, then the arguments as BMParameters. The
	/// receiver runs the method of that name and, with a return method, sends the result back.
	/// </summary>
	public class BMInvoke : BMExternalisable
	{
		public int Id;
		public string Method;
		public object[] Arguments;
		private string returnMethod = "";

		public BMInvoke()
		{
			Arguments = new object[0];
		}

		public BMInvoke(int id, string method, params object[] arguments)
		{
			Id = id;
			Method = method;
			Arguments = arguments ?? new object[0];
		}

		public string ReturnMethod
		{
			get { return returnMethod; }
			set { returnMethod = value ?? ""; }
		}

		public void WriteExternal(BMStream output)
		{
			output.WriteInt(Id);
			output.WriteUTF(Method);
			output.WriteUTF(returnMethod);
			output.WriteInt(Arguments.Length);
			foreach (object argument in Arguments)
			{
				new BMParameter(argument).WriteExternal(output);
			}
		}

		public void ReadExternal(BMStream input)
		{
			Id = input.ReadInt();
			Method = input.ReadUTF();
			returnMethod = input.ReadUTF();
			int count = input.ReadInt();
			if (count < 0)
			{
				throw new BMStreamException("Invalid argument count " + count);
			}
			Arguments = new object[count];
			for (int i = 0; i < count; i++)
			{
				BMParameter parameter = new BMParameter();
				parameter.ReadExternal(input);
				Arguments[i] = parameter.value;
			}
		}

		public override string ToString()
		{
			return Method + "(" + string.Join(", ", Arguments) + ")";
		}
	}
}
