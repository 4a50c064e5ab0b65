// Host for the stand-ins of the store's REST API and Renraro's GetData service, which can't be
// reached here; used by Program.cs and by tests.
namespace StandIns;

public static class StandInHost
{
    /// <summary>Builds (does not start) the stand-in server listening on the given urls
    /// (';'-separated, e.g. "http://127.0.0.1:0" for a free port; after StartAsync, app.Urls has the
    /// bound address).</summary>
    public static WebApplication Build(string urls, string channelDataFile, string? storeChannelsFile = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        // Settings files and environment variables of whatever runs this must not change the host.
        builder.Configuration.Sources.Clear();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            app.Urls.Add(url);
        app.MapStore(storeChannelsFile);
        app.MapRenraro(channelDataFile);
        return app;
    }
}
