namespace Renraro.ShopifyConnector.Model;

/// <summary>
/// The names of the channel settings that <see cref="EcSettings"/> reads.
/// </summary>
public enum BigCommerceSettingsEnum
{
    CategorySyncType,
    ProductSyncType,
    DeltaSyncFrequencyInMin,
    FullSyncFrequencyInMin,
    BigCommerceCategoryKeyType,
    BigCommerceProductKeyType,
    BigCommerceDefaultProductChannels,
    BigCommerceCaptionTemplate,
    BigCommerceValueTemplate,
    BigCommerceVariantOptionsType
}
