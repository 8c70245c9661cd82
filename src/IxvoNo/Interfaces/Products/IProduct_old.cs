/*
 * Product contract that adds a string id, a list of option links and lookup of an option by its
 * link.
 */
using IxvoNo.Links;
using IxvoNo.Interfaces.Products.Options;

namespace IxvoNo.Interfaces.Products
{
	/// <inheritdoc />
	public interface IProduct_old : IProduct
    {
		string GetID();

		LinkToProductOption[] GetAllOptionIds();
	    IBaseOption GetOption(LinkToProductOption link);

    }
}
