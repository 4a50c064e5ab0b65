// Replaces the store's generated API client: the channels call.
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api;

public class ChannelsApi(string basePath, string accessToken)
{
    readonly ApiClient _api = new(basePath, accessToken);

    public Task<ChannelCollectionResponse> ListChannelsAsync(string accept = null) =>
        _api.SendAsync<ChannelCollectionResponse>(Method.Get, "channels", accept: accept);
}
