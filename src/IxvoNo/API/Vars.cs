namespace IxvoNo.API
{
	public static class Vars
	{
		/// <summary>
		/// Held as ushort, so it must stay within 0 to 65535.
		/// </summary>
		public const ushort clientProtocolVersion = 1326;	// IxvoNo client protocol version
	}
}
