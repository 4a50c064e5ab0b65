// Replaces the store's generated API client: the product variants calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class ProductVariantsApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    public Task<VariantCollectionResponse> GetVariantsByProductIdAsync(int? productId) =>
        _api.SendAsync<VariantCollectionResponse>(Method.Get, $"catalog/products/{productId}/variants");

    public Task CreateVariantAsync(ProductVariantFull body, int? productId) =>
        _api.SendAsync(Method.Post, $"catalog/products/{productId}/variants", body);

    /// <summary>
    /// Null ids or body are sent here; the generated client throws on missing required parameters.
    /// </summary>
    public Task UpdateVariantAsync(ProductVariantFull body, int? productId, int? variantId) =>
        _api.SendAsync(Method.Put, $"catalog/products/{productId}/variants/{variantId}", body);

    public Task DeleteVariantByIdAsync(int? productId, int? variantId) =>
        _api.SendAsync(Method.Delete, $"catalog/products/{productId}/variants/{variantId}");
}
