// Replaces the store's generated API client: the product custom fields calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class CustomFieldsApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    /// <summary>
    /// A null productId is sent, where the generated client throws.
    /// </summary>
    public Task<InlineResponse2003> GetCustomFieldsAsync(int? productId) =>
        _api.SendAsync<InlineResponse2003>(Method.Get, $"catalog/products/{productId}/custom-fields");

    public Task DeleteCustomFieldByIdAsync(int? productId, int? customfieldId) =>
        _api.SendAsync(Method.Delete, $"catalog/products/{productId}/custom-fields/{customfieldId}");
}
