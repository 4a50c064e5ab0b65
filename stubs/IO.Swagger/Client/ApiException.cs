// Replaces the store's generated API client: the error thrown for a store answer outside 2xx.
namespace IO.Swagger.Client;

public class ApiException(int errorCode, string message) : Exception(message)
{
    /// <summary>The HTTP status code of the answer, 0 when no answer came.</summary>
    public int ErrorCode { get; } = errorCode;
}
