/*
 * Creates one generated API object per store area in the constructor and exposes each one
 * read-only. All of them are built with the same base path and access token from the bound
 * options. Program registers this class as a singleton, so every consumer shares these ten objects
 * for the life of the process.
 */
using IO.Swagger.Api;
using Microsoft.Extensions.Options;

namespace Renraro.ShopifyConnector.BigCommerce;

/// <summary>
/// Builds the store's API objects for one store from the "BigCommerceApi" settings.
/// </summary>
public class BigCommerceApiClient : IBigCommerceApiClient
{
    public CategoriesApi CategoriesApi { get; }
    public ProductsApi ProductsApi { get; }
    public ChannelsApi ChannelsApi { get; }
    public ChannelAssignmentsApi ChannelAssignmentsApi { get; }
    public ProductImagesApi ProductImagesApi { get; }
    public ProductVideosApi ProductVideosApi { get; }
    public CustomFieldsApi CustomFieldsApi { get; }
    public ProductVariantsApi ProductVariantsApi { get; }
    public ProductVariantOptionsApi ProductVariantOptionsApi { get; }
    public ProductVariantOptionOptionValuesApi ProductVariantOptionOptionValuesApi { get; }

    public BigCommerceApiClient(IOptions<BigCommerceApiOptions> options)
    {
        // TrimEnd drops every trailing slash, so the URL never has a doubled one: ApiUri "base//"
        // and StoreHash "abc" give "base/stores/abc/v3". A null ApiUri throws here, when the
        // container first builds the client.
        var basePath = $"{options.Value.ApiUri.TrimEnd('/')}/stores/{options.Value.StoreHash}/v3";
        var accessToken = options.Value.AccessToken;

        CategoriesApi = new CategoriesApi(basePath, accessToken);
        ProductsApi = new ProductsApi(basePath, accessToken);
        ChannelsApi = new ChannelsApi(basePath, accessToken);
        ChannelAssignmentsApi = new ChannelAssignmentsApi(basePath, accessToken);
        ProductImagesApi = new ProductImagesApi(basePath, accessToken);
        ProductVideosApi = new ProductVideosApi(basePath, accessToken);
        CustomFieldsApi = new CustomFieldsApi(basePath, accessToken);
        ProductVariantsApi = new ProductVariantsApi(basePath, accessToken);
        ProductVariantOptionsApi = new ProductVariantOptionsApi(basePath, accessToken);
        ProductVariantOptionOptionValuesApi = new ProductVariantOptionOptionValuesApi(basePath, accessToken);
    }
}
