/*
 * Plain value pair for d-pad axes, handed to DPadReceived handlers.
 */
namespace ObtaNo.Devices
{
	public struct DPadState
	{
		/// <summary>
		/// Sent as a short, so keep both axes within short range.
		/// </summary>
		public int horizontal;
		public int vertical;
	}
}
