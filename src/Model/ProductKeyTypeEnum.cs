namespace Renraro.ShopifyConnector.Model;

/// <summary>
/// The field that links a Renraro product to its store product.
/// </summary>
public enum ProductKeyTypeEnum
{
    Id,
    Sku,
    Name
}
