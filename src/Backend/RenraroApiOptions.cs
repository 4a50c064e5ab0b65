namespace Renraro.ShopifyConnector.Backend;

/// <summary>
/// Bound from the "RenraroApi" configuration section; all three values are required by the client.
/// </summary>
public class RenraroApiOptions
{
    public const string SectionName = "RenraroApi";
    public string GetDataUri { get; set; }
    public string RenraroToken { get; set; }
    public string Channel { get; set; }
}
