using IO.Swagger.Api;

namespace Renraro.ShopifyConnector.BigCommerce;

/// <summary>
/// The store's REST API, one object per API area; see <see cref="BigCommerceApiClient"/>.
/// </summary>
public interface IBigCommerceApiClient
{
    CategoriesApi CategoriesApi { get; }
    ProductsApi ProductsApi { get; }
    ChannelsApi ChannelsApi { get; }
    ChannelAssignmentsApi ChannelAssignmentsApi { get; }
    ProductImagesApi ProductImagesApi { get; }
    ProductVideosApi ProductVideosApi { get; }
    CustomFieldsApi CustomFieldsApi { get; }
    ProductVariantsApi ProductVariantsApi { get; }
    ProductVariantOptionsApi ProductVariantOptionsApi { get; }
    ProductVariantOptionOptionValuesApi ProductVariantOptionOptionValuesApi { get; }
}
