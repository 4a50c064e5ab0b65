namespace Renraro.ShopifyConnector.Model;

/// <summary>
/// The field that links a Renraro category to its store category.
/// </summary>
public enum CategoryKeyTypeEnum
{
    Id,
    Name
}
