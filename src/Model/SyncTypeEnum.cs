namespace Renraro.ShopifyConnector.Model;

/// <summary>
/// What a sync does with categories or products; the settings list them comma separated.
/// </summary>
[Flags]
public enum SyncTypeEnum
{
    NoSync = 0,
    Add = 1,
    Update = 2,
    Deactivate = 4,
    Delete = 8,
    All = Add | Update | Deactivate
}
