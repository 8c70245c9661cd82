namespace IxvoNo.DTS.WindowInit
{
	public struct Documents
	{
		public enum Filter
		{
			All,
			My
		}

		public Filter filter;
	}
}
