namespace ObtaNo.IO
{
	/// <summary>
	/// Travels as its int value.
	/// </summary>
	public enum PacketType
	{
		DATA,
		ACK
	}
}
