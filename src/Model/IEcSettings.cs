/*
 * Typed view of the channel settings, including the culture and the field mappings that shape
 * custom fields.
 */
using IO.Swagger.Model;

namespace Renraro.ShopifyConnector.Model;

/// <summary>
/// The channel settings read from Renraro; see <see cref="EcSettings"/>.
/// </summary>
public interface IEcSettings
{
    System.Globalization.CultureInfo Culture { get; }
    ProductKeyTypeEnum ProductKeyType { get; }
    CategoryKeyTypeEnum CategoryKeyType { get; }
    int FullSyncFrequencyInMin { get; }
    /// <summary>
    /// These are flags: Add, Update, Deactivate and Delete combine, and All excludes Delete.
    /// </summary>
    SyncTypeEnum CategorySyncType { get; }
    SyncTypeEnum ProductSyncType { get; }
    int DeltaSyncFrequencyInMin { get; }
    Dictionary<string, ProductOptionBase.TypeEnum> VariantOptionsTypes { get; }
    /// <summary>
    /// When empty, EcCustomField uses the mapping's caption, or else the field name.
    /// </summary>
    string BigCommerceCaptionTemplate { get; }
    string BigCommerceValueTemplate { get; }
    List<string> DefaultProductChannels { get; }
    /// <summary>
    /// Matched to a field name ignoring case; the first match wins.
    /// </summary>
    List<EcMapping> Mappings { get; }
    bool HasCategoryMapping { get; }
    bool HasCategorySyncCollection { get; }
    bool UpdateCategorySyncValues { get; }
    bool UpdateProductSyncValues { get; }
    bool UpdateCategorySyncMsg { get; }
    bool UpdateProductSyncMsg { get; }
}
