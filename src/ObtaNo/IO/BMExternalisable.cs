namespace ObtaNo.IO
{
	/// <summary>
	/// An object that writes itself to a BMStream and reads itself back. Registered types travel
	/// with their BMRegistry id in front.
	/// </summary>
	public interface BMExternalisable
	{
		void WriteExternal(BMStream output);
		void ReadExternal(BMStream input);
	}
}
