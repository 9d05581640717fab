namespace ObtaNo.IO
{
	/// <summary>
	/// Channel numbers every device has. Numbers 1, 2, 6 and 7 are a TouchDevice's sensors and 3 is
	/// the registry's RPC.
	/// </summary>
	public enum BuiltinChannel
	{
		MESSAGE_CHANNEL = 0,
		CONTROLS_CHANNEL = 5
	}
}
