/// <summary>
/// Immutable record of a store product's id, title and price text, all set by the constructor.
/// </summary>
public class ProductInfo
{
    public string ProductId { get; private set; }
    public string Title { get; private set; }
    public string Price { get; private set; }

    public ProductInfo(string productId, string title, string price)
    {
        ProductId = productId;
        Title = title;
        Price = price;
    }
}
