// Replaces the store's generated API client: the catalog products calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class ProductsApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    public Task<InlineResponse200> GetProductsAsync(int? page = null, int? limit = null, string name = null,
        List<string> skuIn = null, List<int?> idIn = null, string includeFields = null) =>
        _api.SendAsync<InlineResponse200>(Method.Get, "catalog/products", query:
        [
            ("page", page), ("limit", limit), ("name", name), ("sku:in", skuIn), ("id:in", idIn),
            ("include_fields", includeFields),
        ]);

    public Task<ProductResponse> CreateProductAsync(ProductBase body, string accept = null, string contentType = null) =>
        _api.SendAsync<ProductResponse>(Method.Post, "catalog/products", body, accept: accept, contentType: contentType);

    /// <summary>
    /// A null id or body is still sent, as PUT catalog/products/; the generated client throws on a
    /// missing required parameter instead.
    /// </summary>
    public Task<ProductResponse> UpdateProductAsync(ProductPut body, int? id) =>
        _api.SendAsync<ProductResponse>(Method.Put, $"catalog/products/{id}", body);

    /// <summary>PUT catalog/products with the products as a JSON array.</summary>
    public Task UpdateProductsAsync(string accept, string contentType, List<ProductFull> body, string includeFields = null) =>
        _api.SendAsync(Method.Put, "catalog/products", body, [("include_fields", includeFields)], accept, contentType);

    /// <summary>DELETE catalog/products?id:in=1,2,3</summary>
    public Task DeleteProductsAsync(string accept, List<int?> idIn = null) =>
        _api.SendAsync(Method.Delete, "catalog/products", query: [("id:in", idIn)], accept: accept);
}
