namespace IxvoNo.Interfaces.Products
{
	/// <summary>
	/// The common type of the scene's products, as the legacy part names it (ProductController, IProduct_old): it is used as a
	/// type only, so it declares no members. IProduct.cs beside it declares an IProduct with other
	/// members; they name types that exist nowhere in the program (conditions_bool_op, RotationAttribute, HeightAttribute),
	/// and nothing implements or calls them, so that file stays out of the build (see the README).
	/// </summary>
	public interface IProduct
	{
	}
}
