namespace IxvoNo.Interfaces.Products.Options
{
	/// <summary>
	/// This is a common option link that must be present to all other options
	/// </summary>
	public interface IBaseOption
	{
		/// <summary>
		/// Gets option link for saving parameters
		/// </summary>
		/// <returns></returns>
		string GetOptionId();
	}
}
