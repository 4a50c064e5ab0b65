// Replaces the store's generated API client: the product variant options calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class ProductVariantOptionsApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    public Task<OptionCollectionResponse> GetOptionsAsync(int? productId) =>
        _api.SendAsync<OptionCollectionResponse>(Method.Get, $"catalog/products/{productId}/options");

    /// <summary>
    /// A null productId or body is sent here; the generated client throws on either missing
    /// required parameter.
    /// </summary>
    public Task<OptionResponse> CreateOptionAsync(ProductOptionFull body, int? productId) =>
        _api.SendAsync<OptionResponse>(Method.Post, $"catalog/products/{productId}/options", body);

    /// <summary>Takes a ProductOptionFull as well, which derives from ProductOptionBase.</summary>
    public Task<OptionResponse> UpdateOptionAsync(ProductOptionBase body, int? productId, int? id) =>
        _api.SendAsync<OptionResponse>(Method.Put, $"catalog/products/{productId}/options/{id}", body);

    public Task DeleteOptionByIdAsync(int? productId, int? optionId) =>
        _api.SendAsync(Method.Delete, $"catalog/products/{productId}/options/{optionId}");
}
