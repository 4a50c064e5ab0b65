namespace Renraro.ShopifyConnector.Services;

/// <summary>
/// A worker that <see cref="GenericBackgroundService{TBackgroundWorker}"/> runs until the host stops.
/// </summary>
public interface IBackgroundWorker
{
    Task DoWork(CancellationToken cancellationToken);
}
