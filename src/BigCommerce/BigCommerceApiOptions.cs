namespace Renraro.ShopifyConnector.BigCommerce;

/// <summary>
/// Bound from the "BigCommerceApi" configuration section; all three values are required by the client.
/// </summary>
public class BigCommerceApiOptions
{
    public const string SectionName = "BigCommerceApi";
    public string ApiUri { get; set; }
    public string StoreHash { get; set; }
    public string AccessToken { get; set; }
}
