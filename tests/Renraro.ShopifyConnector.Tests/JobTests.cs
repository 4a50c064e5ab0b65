/*
 * Runs each connector job end to end against the StandIn servers. Every test builds its data with
 * Data(...), starts the servers with StartAsync, and runs a job through the connector objects the
 * StandIn exposes (Renraro, Store, Products()). It then reads the outcome back through the store's
 * generated API clients and through standIn.Field on the data side. All tests share the
 * RuntimeVariables collection, so xUnit runs them one after another. Tests whose outcome depends
 * on saved sync times reset them first with FreshRuntimeVariables. The Color, Variant and Runner
 * XML pieces give the full-sync tests a product with a variant dimension, two variants, images, a
 * video, a feature and a channel.
 */
using System.Diagnostics;
using IO.Swagger.Model;
using Microsoft.Extensions.Options;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.Model;
using Renraro.ShopifyConnector.Services;
using static Renraro.ShopifyConnector.Tests.StandIn;

namespace Renraro.ShopifyConnector.Tests;

/// <summary>
/// One test for each job of the connector, through the connector's own classes joined as the
/// program joins them, against the stand-ins. They share AppData/RuntimeVariables.json, so they run
/// one after the other.
/// </summary>
[Collection("RuntimeVariables")]
public class JobTests
{
    /// <summary>
    /// One variant dimension named Color with an en-US caption. SettingsComeFromTheConfiguration
    /// replaces en-US with de-DE across the whole data text to change the culture the settings
    /// report.
    /// </summary>
    const string Color = "<VariantDimensions><VariantDimension><FeatureName>Color</FeatureName><Captions><Caption culture=\"en-US\">Color</Caption></Captions></VariantDimension></VariantDimensions>";

    /// <summary>
    /// Builds a variant whose Color dimension takes the given value. Its id is also the item id
    /// later passed to Field, as with the SyncDate check on 101.
    /// </summary>
    static string Variant(int id, string sku, string color) =>
        $"<Variant id=\"{id}\">{Fields("sku", sku)}<VariantInstances><VariantInstance><DimensionName>Color</DimensionName><Field>{color}</Field></VariantInstance></VariantInstances></Variant>";

    /// <summary>
    /// Product 10 carries two images, YouTube id abc, a Material feature of Mesh, the Outlet
    /// channel and two Color variants. The full-sync test expects exactly these parts back: two
    /// images, one video, one custom field, one option with Blue and Red, and channel id 2.
    /// </summary>
    static readonly string Runner = Product(10,
        Fields("name", "Runner", "sku", "RUN", "price", "10", "videos_youtube", "abc", "Material", "Mesh", "channels", "Outlet"),
        "<Images><Image name=\"image_url\"><Url>http://127.0.0.1/run.png</Url></Image><Image><Url>http://127.0.0.1/run2.png</Url></Image></Images>"
        + Color + "<Variants>" + Variant(101, "RUN-RED", "Red") + Variant(102, "RUN-BLUE", "Blue") + "</Variants>");

    /// <summary>
    /// Creates a product straight in the store, bypassing the connector, with the name also used as
    /// sku. This is how tests seed store-only products or products the data already links to.
    /// </summary>
    internal static async Task<ProductFull> StoreProduct(StandIn standIn, string name) =>
        (await standIn.Store.ProductsApi.CreateProductAsync(new ProductBase(name: name, sku: name, type: TypeEnum.Physical, isVisible: true), "", "")).Data;

    /// <summary>
    /// No limit is sent, so StoreStandIn.Page returns at most the first 50 products, which covers
    /// every test here.
    /// </summary>
    internal static async Task<List<ProductFull>> StoreProducts(StandIn standIn) => (await standIn.Store.ProductsApi.GetProductsAsync()).Data;

    [Fact]
    public async Task TheProgramStartsFromItsSettingsAndRetriesTheRefusedLicence()
    {
        // Data() with no settings and no products gives the connector nothing to sync, so the only
        // thing observed is the licence refusal.
        await using var standIn = await StartAsync(Data());
        // Runs the built connector as its own dotnet process, so settings reach it only through
        // environment variables. A double underscore stands for the ':' section separator in .NET
        // configuration, so RenraroApi__Channel sets RenraroApi:Channel.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Renraro.ShopifyConnector.dll"))
        {
            RedirectStandardOutput = true,
            WorkingDirectory = AppContext.BaseDirectory
        };
        start.Environment["RenraroApi__GetDataUri"] = standIn.Url + "/GetData.asmx";
        start.Environment["RenraroApi__Channel"] = Channel;
        start.Environment["RenraroApi__RenraroToken"] = "token";
        start.Environment["BigCommerceApi__ApiUri"] = standIn.Url;
        using var program = Process.Start(start)!;
        try
        {
            var refusals = 0;
            // Each line read gets 40 seconds. A null line means the output closed, which ends the
            // loop with fewer than two refusals and fails the assertion. Two refusals ten seconds
            // apart prove that the connector retries rather than exits.
            while (refusals < 2 && await program.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(40)) is { } line)
            {
                if (line.Contains($"retry in 10 seconds. The Channel '{Channel}' is not a part of the license"))
                    refusals++;
            }
            Assert.Equal(2, refusals);
        }
        finally
        {
            // Kill(true) ends the whole process tree, so the retrying connector does not outlive
            // the test, even when the assertion fails.
            program.Kill(true);
        }
    }

    [Theory]
    [InlineData("Channel")]
    [InlineData("GetDataUri")]
    [InlineData("RenraroToken")]
    public void AMissingSettingIsLoggedAndThrown(string missing)
    {
        var options = new RenraroApiOptions { Channel = "Test", GetDataUri = "http://127.0.0.1:1/GetData.asmx", RenraroToken = "token" };
        // Blanks exactly one of the three required settings by reflection, leaving the other two
        // valid. Assert.Throws<Exception> matches the exact type, so the constructor must throw a
        // plain Exception, not a subclass.
        typeof(RenraroApiOptions).GetProperty(missing)!.SetValue(options, "");
        var log = new ListLogger<RenraroApiClient>();

        var error = Assert.Throws<Exception>(() => new RenraroApiClient(Options.Create(options), log));

        Assert.Equal($"The '{missing}' is missing in the config file", error.Message);
        Assert.True(log.Has($"Error: The '{missing}' is missing"));
    }

    [Theory]
    [InlineData("5.2.9", false)]
    [InlineData("5.3.1", true)]
    public async Task VersionsBelow531AreRefused(string version, bool accepted)
    {
        await using var standIn = await StartAsync(Data(version: version));

        // Record.Exception yields null when checkVersion returns, so 5.2.9 must throw and 5.3.1
        // must not.
        var error = Record.Exception(standIn.Renraro.checkVersion);

        Assert.Equal(accepted, error is null);
    }

    [Fact]
    public async Task SettingsComeFromTheConfiguration()
    {
        // The channel list has a space after its comma; the DefaultProductChannels assertion
        // expects both names trimmed and kept in the given order.
        await using var standIn = await StartAsync(Data(
            Setting("ProductSyncType", "Add,Delete") + Setting("CategorySyncType", "Update") +
            Setting("FullSyncFrequencyInMin", "30") + Setting("DeltaSyncFrequencyInMin", "5") +
            Setting("BigCommerceProductKeyType", "Name") + Setting("BigCommerceCategoryKeyType", "Name") +
            Setting("BigCommerceDefaultProductChannels", "Outlet, Default Storefront") +
            Setting("BigCommerceCaptionTemplate", "{Caption} ({Unit})") + Setting("BigCommerceValueTemplate", "{Value}") +
            Setting("BigCommerceVariantOptionsType_Color", "Dropdown"),
            productMappings: "<Mapping><To>SyncID</To></Mapping><Mapping><To>Material</To><Feature><Name>Material</Name></Feature></Mapping>",
            categoryMappings: "<Mapping><To>SyncCollection</To></Mapping>").Replace("en-US", "de-DE"));

        var settings = await standIn.Renraro.GetSettings();

        Assert.Equal(SyncTypeEnum.Add | SyncTypeEnum.Delete, settings.ProductSyncType);
        Assert.Equal(SyncTypeEnum.Update, settings.CategorySyncType);
        Assert.Equal((30, 5), (settings.FullSyncFrequencyInMin, settings.DeltaSyncFrequencyInMin));
        Assert.Equal((ProductKeyTypeEnum.Name, CategoryKeyTypeEnum.Name), (settings.ProductKeyType, settings.CategoryKeyType));
        Assert.Equal(new[] { "Outlet", "Default Storefront" }, settings.DefaultProductChannels);
        Assert.Equal(("{Caption} ({Unit})", "{Value}"), (settings.BigCommerceCaptionTemplate, settings.BigCommerceValueTemplate));
        Assert.Equal(ProductOptionBase.TypeEnum.Dropdown, settings.VariantOptionsTypes["Color"]);
        Assert.Equal("de-DE", settings.Culture.Name);
        Assert.Equal("Material", Assert.Single(settings.Mappings, m => m.EcName == "Material").FeatureName);
        Assert.True(settings.HasCategoryMapping && settings.HasCategorySyncCollection);
        // No mapping here targets anything but SyncID, SyncCollection and Material, and for that
        // case all four Update flags are expected false.
        Assert.False(settings.UpdateCategorySyncValues || settings.UpdateCategorySyncMsg || settings.UpdateProductSyncValues || settings.UpdateProductSyncMsg);
    }

    [Fact]
    public async Task AFullThenADeltaRunIsSavedAndTheNextStartWaits()
    {
        // Starting from reset runtime variables makes the first run begin with a full sync. The
        // second run then finds the times the first one saved.
        FreshRuntimeVariables();
        await using var standIn = await StartAsync(Data(
            Setting("FullSyncFrequencyInMin", "60") + Setting("DeltaSyncFrequencyInMin", "1"),
            products: Product(10, Fields("name", "Runner", "sku", "RUN"))));

        // Lets the worker run until it logs the wait before the next delta, then cancels it.
        // DoWork must end in an OperationCanceledException or a subclass, which ThrowsAnyAsync
        // allows.
        async Task<ListLogger<ConnectorWorkerService>> run()
        {
            var log = new ListLogger<ConnectorWorkerService>();
            using var stop = new CancellationTokenSource();
            var work = new ConnectorWorkerService(standIn.Renraro, standIn.Store, log).DoWork(stop.Token);
            await log.WaitFor("The next delta synchronization will start in");
            stop.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => work);
            return log;
        }

        var first = (await run()).Messages.ToList();
        var saved = RuntimeVariables.GetRuntimeVariables();
        var second = await run();

        // FindIndex returns -1 for a missing message, so this ordering check alone would pass
        // without any delta line; the Contains check that follows closes that gap.
        Assert.True(first.FindIndex(m => m.Contains("Start full synchronization")) < first.FindIndex(m => m.Contains("Start delta synchronization")));
        Assert.Contains(first, m => m.Contains("Start delta synchronization"));
        // The full sync must have been saved within the last minute and no later than the delta
        // sync.
        Assert.InRange(saved.LastFullSync, DateTimeOffset.UtcNow.AddMinutes(-1), saved.LastDeltaSync);
        Assert.Single(await StoreProducts(standIn));
        // With a full sync every 60 minutes and a delta every minute, the second start finds both
        // saved times recent. It should only wait, so no product synchronization is logged.
        Assert.False(second.Has("synchronization of products"));
    }

    [Fact]
    public async Task TheChannelSetupMessagesAreLogged()
    {
        await using var standIn = await StartAsync(Data(
            productMappings: "<Mapping><Feature><Name>Material</Name></Feature></Mapping>",
            products: Product(10, Fields("name", "Runner"))));

        // ValidateEc must report the sku-less product and the To-less mapping as warnings in
        // RenraroLog, without throwing.
        await standIn.Renraro.ValidateEc();

        Assert.True(standIn.RenraroLog.Has("Warning: Product 10 has no sku"));
        Assert.True(standIn.RenraroLog.Has("Warning: A Product mapping (feature 'Material') has no To field"));
    }

    [Fact]
    public async Task CategoriesAreCreatedUnderTheirParentsAndStoreOnlyOnesHidden()
    {
        await using var standIn = await StartAsync(Data(Setting("CategorySyncType", "Add,Update,Deactivate"),
            "<Category id=\"1\" parentid=\"0\">" + Fields("name", "Shoes") + "</Category>" +
            "<Category id=\"2\" parentid=\"1\">" + Fields("name", "Running") + "</Category>"));
        // A store category with no counterpart in the data. With Deactivate in the sync type it
        // must stay in the store but become hidden.
        await standIn.Store.CategoriesApi.CreateCategoryAsync(new Category1(parentId: 0, name: "Old", isVisible: true));
        var settings = await standIn.Renraro.GetSettings();

        await new CategoriesService(standIn.Renraro, standIn.Store, settings, standIn.Log, CancellationToken.None).UpdateAndGetCategoriesAsync();

        // ToDictionary throws on a repeated name, so this also checks that no category was created
        // twice.
        var store = (await standIn.Store.CategoriesApi.GetCategoriesAsync()).Data.ToDictionary(c => c.Name);
        Assert.Equal(store["Shoes"]._Id, store["Running"].ParentId);
        Assert.Equal(0, store["Shoes"].ParentId);
        Assert.False(store["Old"].IsVisible);
        // The connector writes each new store category id back into the data item's SyncID field.
        Assert.Equal($"{store["Shoes"]._Id}", await standIn.Field(1, "SyncID"));
        Assert.Equal($"{store["Running"]._Id}", await standIn.Field(2, "SyncID"));
    }

    [Fact]
    public async Task AFullSyncCreatesAProductWithAllItsPartsThenUpdatesItInPlace()
    {
        FreshRuntimeVariables();
        await using var standIn = await StartAsync(Data(
            Setting("ProductSyncType", "Add,Update,Deactivate") + Setting("BigCommerceVariantOptionsType_Color", "Swatch"),
            products: Runner));
        // Old exists only in the store; with Deactivate set, the full sync must hide it.
        var storeOnly = await StoreProduct(standIn, "Old");

        await (await standIn.Products()).SyncFullProducts();

        var runner = Assert.Single(await StoreProducts(standIn), p => p.Sku == "RUN");
        var id = runner.Id;
        Assert.False(Assert.Single(await StoreProducts(standIn), p => p.Id == storeOnly.Id).IsVisible);
        var option = Assert.Single((await standIn.Store.ProductVariantOptionsApi.GetOptionsAsync(id)).Data);
        Assert.Equal(("Color", ProductOptionBase.TypeEnum.Swatch), (option.DisplayName, option.Type));
        Assert.Equal(new[] { "Blue", "Red" }, option.OptionValues.Select(v => v.Label).Order());
        Assert.Equal(2, (await standIn.Store.ProductImagesApi.GetProductImagesAsync(id)).Data.Count);
        Assert.Equal("abc", Assert.Single((await standIn.Store.ProductVideosApi.GetProductVideosAsync(id)).Data).VideoId);
        Assert.Equal(("Material", "Mesh"), Assert.Single((await standIn.Store.CustomFieldsApi.GetCustomFieldsAsync(id)).Data) is var f ? (f.Name, f.Value) : default);
        // An empty filter lists every assignment. After the first run, the runner must be linked
        // only to channel 2, which comes from its Outlet channels field.
        Assert.Equal(new[] { 2 }, (await standIn.Store.ChannelAssignmentsApi.GetProductsChannelAssignmentsAsync("")).Data.Where(a => a.ProductId == id).Select(a => a.ChannelId));
        Assert.Equal($"{id}", await standIn.Field(10, "SyncID"));
        Assert.NotNull(await standIn.Field(10, "SyncDate"));
        Assert.NotNull(await standIn.Field(101, "SyncDate"));
        // Kept so the second run can be checked to update these same variants rather than recreate
        // them.
        var variantIds = (await standIn.Store.ProductVariantsApi.GetVariantsByProductIdAsync(id)).Data.Select(v => v.Id).Order();

        await standIn.SetField(10, "name", "Runner 2");
        // Switching channels to Default Storefront must replace the Outlet assignment, not add to
        // it, leaving channel 1 alone.
        await standIn.SetField(10, "channels", "Default Storefront");
        await (await standIn.Products()).SyncFullProducts();

        Assert.Equal("Runner 2", Assert.Single(await StoreProducts(standIn), p => p.Sku == "RUN").Name);
        var variants = (await standIn.Store.ProductVariantsApi.GetVariantsByProductIdAsync(id)).Data;
        Assert.Equal(new[] { "RUN-BLUE", "RUN-RED" }, variants.Select(v => v.Sku).Order());
        Assert.Equal(variantIds, variants.Select(v => v.Id).Order());
        // Each variant must still point at the single Color option from the first run, so no
        // duplicate option was made.
        Assert.All(variants, v => Assert.Equal(option.Id, Assert.Single(v.OptionValues).OptionId));
        Assert.Single((await standIn.Store.ProductVariantOptionsApi.GetOptionsAsync(id)).Data);
        Assert.Equal(2, (await standIn.Store.ProductImagesApi.GetProductImagesAsync(id)).Data.Count);
        Assert.Single((await standIn.Store.ProductVideosApi.GetProductVideosAsync(id)).Data);
        Assert.Single((await standIn.Store.CustomFieldsApi.GetCustomFieldsAsync(id)).Data);
        Assert.Equal(new[] { 1 }, (await standIn.Store.ChannelAssignmentsApi.GetProductsChannelAssignmentsAsync("")).Data.Where(a => a.ProductId == id).Select(a => a.ChannelId));
    }

    [Fact]
    public async Task ASkuDeltaReadsOnlyTheSavedWindowAndLinksBySku()
    {
        await using var standIn = await StartAsync(Data(Setting("BigCommerceProductKeyType", "Sku"),
            products: Product(10, Fields("name", "Runner", "sku", "RUN"), modified: "2026-01-01T00:00:00") +
                      Product(20, Fields("name", "Walker", "sku", "WALK"), modified: "2026-06-01T00:00:00")));
        // A store product whose sku WALK matches data product 20. Linking by sku means Walker must
        // update this product rather than create a second one.
        var walk = await StoreProduct(standIn, "WALK");
        var runtimeVariables = FreshRuntimeVariables();
        // The saved upper bound lies between the two products' modified times, so only Walker
        // falls in the delta window and Runner is never created.
        runtimeVariables.LastSuccessfulProductsUpdateModifiedTo = new DateTimeOffset(2026, 3, 1, 0, 0, 0, TimeSpan.Zero);

        await (await standIn.Products(runtimeVariables)).SyncDeltaProducts();

        Assert.Equal((walk.Id, "Walker"), Assert.Single(await StoreProducts(standIn)) is var p ? (p.Id, p.Name) : default);
        // After the run, the previous upper bound becomes the new lower bound of the window.
        Assert.Equal(new DateTimeOffset(2026, 3, 1, 0, 0, 0, TimeSpan.Zero), runtimeVariables.LastSuccessfulProductsUpdateModifiedFrom);
    }

    [Fact]
    public async Task AnIdDeltaSyncsOnlyMovedAndUnlinkedProducts()
    {
        await using var standIn = await StartAsync(Data());
        var same = await StoreProduct(standIn, "A");
        var moved = await StoreProduct(standIn, "B");
        // The first servers exist only to obtain the store ids and modification time written into
        // the next data. They are disposed before the second servers start.
        await standIn.DisposeAsync();
        await using var withLinks = await StartAsync(Data(products:
            Product(10, Fields("name", "A-new", "sku", "A", "SyncID", $"{same.Id}", "SyncDate", $"{same.DateModified:yyyy-MM-ddTHH:mm:ssZ}")) +
            Product(20, Fields("name", "B-new", "sku", "B", "SyncID", $"{moved.Id}", "SyncDate", "2000-01-01T00:00:00Z")) +
            Product(30, Fields("name", "C", "sku", "C"))));
        // Created in the same order as before, so these take the ids that same and moved had,
        // which the SyncID fields point at.
        await StoreProduct(withLinks, "A");
        await StoreProduct(withLinks, "B");

        await (await withLinks.Products()).SyncDeltaProducts();

        // A keeps its store name, showing that an unchanged linked product is skipped. B is
        // renamed and C is created.
        Assert.Equal(new[] { "A", "B-new", "C" }, (await StoreProducts(withLinks)).Select(p => p.Name).Order());
    }

    [Fact]
    public async Task AFailingProductGetsItsMessageAndTheRunGoesOn()
    {
        await using var standIn = await StartAsync(Data(products:
            Product(10, Fields("name", "Broken", "sku", "BRK"), "<Variants>" + Variant(101, "BRK-RED", "Red") + "</Variants>") +
            Product(20, Fields("name", "Good", "sku", "GOOD", "SyncMsg", "old error"))));

        await (await standIn.Products()).SyncFullProducts();

        // The failure of Broken must not stop the run, so Good is still created.
        Assert.Equal("GOOD", Assert.Single(await StoreProducts(standIn)).Sku);
        Assert.Equal("The product Broken has 1 variants, but no Variant Dimension. The product can not be created without the variant dimension", await standIn.Field(10, "SyncMsg"));
        // A successful sync clears an earlier SyncMsg to an empty string.
        Assert.Equal("", await standIn.Field(20, "SyncMsg"));
        Assert.True(standIn.Log.Has("Error: The product Broken failed"));
    }
}
