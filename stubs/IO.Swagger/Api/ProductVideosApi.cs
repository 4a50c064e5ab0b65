// Replaces the store's generated API client: the product videos calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class ProductVideosApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    /// <summary>
    /// A null productId is sent; the generated client throws.
    /// </summary>
    public Task<ProductVideoCollectionResponse> GetProductVideosAsync(int? productId) =>
        _api.SendAsync<ProductVideoCollectionResponse>(Method.Get, $"catalog/products/{productId}/videos");

    public Task DeleteProductVideoAsync(int? productId, int? id) =>
        _api.SendAsync(Method.Delete, $"catalog/products/{productId}/videos/{id}");
}
