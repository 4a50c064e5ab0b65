// Replaces the store's generated API client: the product variant option values calls.
using IO.Swagger.Client;
using RestSharp;

namespace IO.Swagger.Api;

public class ProductVariantOptionOptionValuesApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    public Task DeleteOptionValueByIdAsync(string accept, int? productId, int? optionId, int? valueId) =>
        _api.SendAsync(Method.Delete, $"catalog/products/{productId}/options/{optionId}/values/{valueId}", accept: accept);
}
