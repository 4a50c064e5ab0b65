// Replaces the store's generated API client: the product images calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class ProductImagesApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    /// <summary>
    /// A null productId is sent; the generated client throws.
    /// </summary>
    public Task<ProductImageCollectionResponse> GetProductImagesAsync(int? productId) =>
        _api.SendAsync<ProductImageCollectionResponse>(Method.Get, $"catalog/products/{productId}/images");

    public Task DeleteProductImageAsync(int? productId, int? id) =>
        _api.SendAsync(Method.Delete, $"catalog/products/{productId}/images/{id}");
}
