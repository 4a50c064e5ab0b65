// Replaces the store's generated API client: the product channel assignments calls.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class ChannelAssignmentsApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    public Task<ProductChannelAssignmentCollectionResponse> GetProductsChannelAssignmentsAsync(string accept = null) =>
        _api.SendAsync<ProductChannelAssignmentCollectionResponse>(Method.Get, "catalog/products/channel-assignments",
            accept: accept);

    /// <summary>PUT catalog/products/channel-assignments with the assignments as a JSON array.</summary>
    public Task CreateProductsChannelAssignmentsAsync(List<ProductChannelAssignment> body) =>
        _api.SendAsync(Method.Put, "catalog/products/channel-assignments", body);

    /// <summary>Both filters are comma-joined id lists, e.g. "5,5" and "1,2".</summary>
    public Task DeleteProductsChannelAssignmentsAsync(string accept, string productIdIn = null, string channelIdIn = null) =>
        _api.SendAsync(Method.Delete, "catalog/products/channel-assignments",
            query: [("product_id:in", productIdIn), ("channel_id:in", channelIdIn)], accept: accept);
}
