using IxvoNo.DTS.Products;
using System.Collections.Generic;

namespace IxvoNo.Interfaces.Products.Options
{
	/// <summary>
	/// Allows a product to render its visual elements in artboard
	/// </summary>
	public interface IArtboard : IBaseOption
	{
		void Clear();
		/// <summary>
		/// Clear and AddArtboardElements are separate, so replacing content takes both calls.
		/// </summary>
		void AddArtboardElements(List<ArtboardElement> elements);
	}
}
