// Replaces the store's generated API client: the catalog categories calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class CategoriesApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    /// <summary>GET catalog/categories, filtered by exact name when one is given.</summary>
    public Task<CategoryBase> GetCategoriesAsync(string name = null) =>
        _api.SendAsync<CategoryBase>(Method.Get, "catalog/categories", query: [("name", name)]);

    public Task<CategoryResponse> CreateCategoryAsync(Category1 body) =>
        _api.SendAsync<CategoryResponse>(Method.Post, "catalog/categories", body);

    public Task UpdateCategoryAsync(Category2 body, int? id) =>
        _api.SendAsync(Method.Put, $"catalog/categories/{id}", body);

    /// <summary>DELETE catalog/categories?id:in=1,2,3</summary>
    public Task DeleteCategoriesAsync(List<int?> id = null) =>
        _api.SendAsync(Method.Delete, "catalog/categories", query: [("id:in", id)]);
}
