namespace Renraro.ShopifyConnector.Services;

/// <summary>
/// <see cref="ConnectorWorkerService"/>
/// </summary>
public interface IConnectorWorkerService
{
}
