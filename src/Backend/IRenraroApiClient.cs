/*
 * Declares what the connector reads from Renraro and writes back. The category and product reads
 * take the channel settings as an argument. The Update calls send a store id, a modified date or
 * an error text for one category or product.
 */
using IO.Swagger.Model;
using Renraro.ShopifyConnector.Model;

namespace Renraro.ShopifyConnector.Backend;

/// <summary>
/// The calls of the Renraro GetData service that the sync services use; see <see cref="RenraroApiClient"/>.
/// </summary>
public interface IRenraroApiClient
{
    Task ValidateEc();

    Task<IEcSettings> GetSettings();

    Task<IEnumerable<EcCategory>> GetCategories(IEcSettings ecSettings);

    Task<IEnumerable<EcProduct>> GetProducts(IEnumerable<ChannelWithoutCurrencies> channels, IEnumerable<EcCategory> categories, IEcSettings ecSettings);

    /// <summary>
    /// Takes the same inputs as GetProducts, plus a time range.
    /// </summary>
    Task<IEnumerable<EcProduct>> GetProductsByModifiedInterval(DateTimeOffset modifiedFrom, DateTimeOffset modifiedTo, IEnumerable<ChannelWithoutCurrencies> channels, IEnumerable<EcCategory> categories, IEcSettings ecSettings);

    Task UpdateBcCategoryId(EcCategory ecCategory);

    Task UpdateBcProductId(EcProduct ecProduct, int bcProductId, DateTimeOffset bcModifiedDate);

    Task UpdateProductErrorMessage(int id, string message);
}
