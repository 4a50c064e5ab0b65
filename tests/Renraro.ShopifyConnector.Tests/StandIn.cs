/*
 * Starts the StandInHost from a temporary channel data file and points the connector's SOAP,
 * Renraro and BigCommerce clients at it, so tests can drive the real services and read results
 * back. StartAsync writes the file, binds port 0 and wraps the started host. DisposeAsync stops
 * the host and deletes the file, so callers use await using. Products builds the services in the
 * order they depend on each other. The static helpers compose data files, and ListLogger records
 * messages for assertions and for WaitFor.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.BigCommerce;
using Renraro.ShopifyConnector.Model;
using Renraro.ShopifyConnector.RenraroApi;
using Renraro.ShopifyConnector.Services;
using StandIns;

namespace Renraro.ShopifyConnector.Tests;

/// <summary>
/// The stand-ins from stubs/ started in-process on a free loopback port with a test's own channel
/// data, and the connector's real clients pointed at them. The licence check stays in force, so the
/// Renraro client is made as its constructor leaves it after that check.
/// </summary>
public sealed class StandIn : IAsyncDisposable
{
    /// <summary>
    /// Written as the channel id in Data, sent with every Execute call and set as the Renraro
    /// client's channel, so all three agree.
    /// </summary>
    public const string Channel = "Test";
    readonly WebApplication _app;
    readonly string _file;

    public string Url { get; }
    public GetDataSoapClient Soap { get; }
    public RenraroApiClient Renraro { get; }
    public BigCommerceApiClient Store { get; }
    public ListLogger<RenraroApiClient> RenraroLog { get; } = new();
    public ListLogger<ConnectorWorkerService> Log { get; } = new();

    StandIn(WebApplication app, string file)
    {
        _app = app;
        _file = file;
        // Read after the host has started, so it holds the port actually bound rather than 0;
        // every client below is built from it.
        Url = app.Urls.First();
        Soap = new GetDataSoapClient(GetDataSoapClient.EndpointConfiguration.GetDataSoap, Url + "/GetData.asmx");
        // GetUninitializedObject runs no constructor, so every field stays default until the three
        // private fields are set by name. A renamed field makes GetField return null and SetValue
        // fail.
        Renraro = (RenraroApiClient)RuntimeHelpers.GetUninitializedObject(typeof(RenraroApiClient));
        foreach (var (field, value) in new (string, object)[] { ("_channel", Channel), ("_logger", RenraroLog), ("_renraroApiClient", Soap) })
            typeof(RenraroApiClient).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Renraro, value);
        Store = new BigCommerceApiClient(Options.Create(new BigCommerceApiOptions { ApiUri = Url, StoreHash = "test", AccessToken = "token" }));
    }

    public static async Task<StandIn> StartAsync(string channelData)
    {
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, channelData);
        // Port 0 lets the system pick a free port, so instances started together do not collide.
        var app = StandInHost.Build("http://127.0.0.1:0", file);
        await app.StartAsync();
        return new StandIn(app, file);
    }

    public async ValueTask DisposeAsync()
    {
        // The host is stopped before its data file is removed.
        await _app.DisposeAsync();
        File.Delete(_file);
    }

    public async Task<ProductsService> Products(RuntimeVariables? runtimeVariables = null)
    {
        // Each call also runs a category sync against the store, because ProductsService is given
        // the resulting categories along with settings, channels and assignments. With no
        // argument, the saved runtime variables are wiped. Passing one instance to several calls
        // carries its schedule state from run to run.
        var settings = await Renraro.GetSettings();
        var channels = await Store.ChannelsApi.ListChannelsAsync("");
        var assignments = await Store.ChannelAssignmentsApi.GetProductsChannelAssignmentsAsync("");
        var categories = await new CategoriesService(Renraro, Store, settings, Log, CancellationToken.None).UpdateAndGetCategoriesAsync();
        return new ProductsService(channels.Data, categories, assignments.Data, settings, Renraro, Store, Log,
            runtimeVariables ?? FreshRuntimeVariables(), CancellationToken.None);
    }

    /// <summary>Clears the saved AppData/RuntimeVariables.json, so the schedule starts from its defaults.</summary>
    public static RuntimeVariables FreshRuntimeVariables()
    {
        // The path lies next to the assembly holding RuntimeVariables, so every test in the run
        // shares one file.
        var file = Path.Combine(Path.GetDirectoryName(typeof(RuntimeVariables).Assembly.Location)!, "AppData", "RuntimeVariables.json");
        if (File.Exists(file))
            File.Delete(file);
        return RuntimeVariables.GetRuntimeVariables();
    }

    /// <summary>A field of a Renraro category, product or variant, as the service answers it now.</summary>
    public async Task<string?> Field(int id, string name)
    {
        // The products root is appended under the categories root, so one search covers both,
        // categories first. Channel is skipped because it also has an id, and no match or no such
        // field gives null.
        var answer = await Execute("GetCategories");
        answer.Root!.Add((await Execute("GetProducts")).Root);
        return answer.Descendants().FirstOrDefault(e => (string?)e.Attribute("id") == $"{id}" && e.Name != "Channel")?
            .Element("Fields")?.Elements("Field").FirstOrDefault(f => (string?)f.Attribute("name") == name)?.Value;
    }

    /// <summary>
    /// Targets the item whose RenraroId feature equals id; name and value go into the XML
    /// unescaped.
    /// </summary>
    public Task SetField(int id, string name, string value) =>
        Execute("UpdateProducts", $"<Parameter id=\"Keys\" featurename=\"RenraroId\" value=\"{id}\"/><Parameter id=\"Update\"><Value fieldname=\"{name}\">{value}</Value></Parameter>");

    async Task<XDocument> Execute(string method, string parameters = "") =>
        XDocument.Parse((await Soap.ExecuteQueryAsync(
            $"<Execute method=\"{method}\"><Parameter id=\"Channel\" value=\"{Channel}\"/>{parameters}</Execute>")).Body.ExecuteQueryResult);

    /// <summary>A channel data file for the Renraro stand-in.</summary>
    public static string Data(string settings = "", string categories = "", string products = "", string version = "5.3.1",
        string productMappings = "<Mapping><To>SyncID</To></Mapping><Mapping><To>SyncDate</To></Mapping><Mapping><To>SyncMsg</To></Mapping>",
        string categoryMappings = "<Mapping><To>SyncID</To></Mapping><Mapping><To>SyncMsg</To></Mapping>") =>
        $"""
        <RenraroData version="{version}"><Channel id="{Channel}">
          <Settings>{settings}</Settings>
          <Languages><Language><ECommerceCultureId>en-US</ECommerceCultureId></Language></Languages>
          <Category><Mappings>{categoryMappings}</Mappings></Category>
          <Product><Mappings>{productMappings}</Mappings></Product>
          <Variant><Mappings><Mapping><To>SyncDate</To></Mapping></Mappings></Variant>
          <Categories>{categories}</Categories>
          <Products>{products}</Products>
        </Channel></RenraroData>
        """;

    public static string Setting(string name, string value) => $"<Setting><Name>{name}</Name><Value>{value}</Value></Setting>";

    /// <summary>
    /// Arguments are taken in name/value pairs; an odd count leaves a last chunk of one, and f[1]
    /// throws.
    /// </summary>
    public static string Fields(params string[] nameValues) =>
        "<Fields>" + string.Concat(nameValues.Chunk(2).Select(f => $"<Field name=\"{f[0]}\">{f[1]}</Field>")) + "</Fields>";

    public static string Product(int id, string fields, string more = "", string modified = "2026-01-01T00:00:00") =>
        $"<Product id=\"{id}\" modified=\"{modified}\">{fields}{more}</Product>";
}

/// <summary>Keeps every message logged, with its level.</summary>
public sealed class ListLogger<T> : ILogger<T>
{
    /// <summary>
    /// A concurrent queue, so messages can be added from several threads while a test reads them.
    /// Each entry is prefixed with its level, as in "Error: ".
    /// </summary>
    public ConcurrentQueue<string> Messages { get; } = new();

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        Messages.Enqueue($"{logLevel}: {formatter(state, exception)}");

    public bool Has(string text) => Messages.Any(m => m.Contains(text));

    public async Task WaitFor(string text)
    {
        // Polls every 100 ms up to 600 times, about a minute, then fails with every message logged
        // so far.
        for (var i = 0; i < 600 && !Has(text); i++)
            await Task.Delay(100);
        Assert.True(Has(text), $"'{text}' was not logged: {string.Join(Environment.NewLine, Messages)}");
    }
}
