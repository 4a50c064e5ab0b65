namespace Renraro.ShopifyConnector.Model;

/// <summary>
/// The mapping targets ("To") that the connector reads or writes back itself.
/// </summary>
public enum MappingName
{
    SyncID,
    SyncDate,
    SyncMsg,
    SyncCollection,
    VariantDimension
}
