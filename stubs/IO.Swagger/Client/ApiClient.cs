// Replaces the store's generated API client: the one request helper all API classes share.
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using RestSharp;

namespace IO.Swagger.Client;

/// <summary>
/// Sends one store request with the access token and parses the JSON answer. Bodies use the
/// store's snake_case names, leave null members out, write enums as the store's strings and dates
/// as ISO 8601 with offset.
/// </summary>
internal class ApiClient(string basePath, string accessToken)
{
    static readonly JsonSerializerSettings JsonSettings = new()
    {
        ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
        NullValueHandling = NullValueHandling.Ignore,
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'sszzz",
        Converters = { new StringEnumConverter() },
    };

    readonly RestClient _client = new(basePath);

    /// <summary>Sends the request and parses the answer as T.</summary>
    public async Task<T> SendAsync<T>(Method method, string path, object body = null,
        (string Name, object Value)[] query = null, string accept = null, string contentType = null) =>
        JsonConvert.DeserializeObject<T>(await SendAsync(method, path, body, query, accept, contentType), JsonSettings);

    /// <summary>
    /// Sends the request and returns the answer's text. Null query values are left out, lists are
    /// joined with commas, and query names such as "id:in" are sent as they are. Empty accept and
    /// content type values are not sent.
    /// </summary>
    public async Task<string> SendAsync(Method method, string path, object body = null,
        (string Name, object Value)[] query = null, string accept = null, string contentType = null)
    {
        var request = new RestRequest(path, method);
        request.AddHeader("X-Auth-Token", accessToken);
        if (!string.IsNullOrEmpty(accept))
            request.AddHeader("Accept", accept);
        if (!string.IsNullOrEmpty(contentType))
            request.AddHeader("Content-Type", contentType);
        foreach (var (name, value) in query ?? [])
        {
            if (value != null)
                request.AddQueryParameter(name, Uri.EscapeDataString(format(value)), encode: false);
        }
        if (body != null)
            request.AddStringBody(JsonConvert.SerializeObject(body, JsonSettings), ContentType.Json);

        var response = await _client.ExecuteAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new ApiException((int)response.StatusCode,
                $"Error calling {method} {path}: {(int)response.StatusCode} {response.Content ?? response.ErrorMessage}");
        return response.Content;
    }

    static string format(object value) => value switch
    {
        null => "",
        string text => text,
        IEnumerable items => string.Join(",", items.Cast<object>().Select(format)),
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };
}
