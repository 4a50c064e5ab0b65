/*
 * Runs the product, category and worker services against a fresh StandIn per test and checks the
 * outcome in the store and in the SyncMsg fields. StoreProduct and StoreProducts come from
 * JobTests. Tests in the RuntimeVariables collection run one at a time, since
 * FreshRuntimeVariables deletes a file they share.
 */
using System.Reflection;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Renraro.ShopifyConnector.BigCommerce;
using Renraro.ShopifyConnector.Services;
using static Renraro.ShopifyConnector.Tests.JobTests;
using static Renraro.ShopifyConnector.Tests.StandIn;

namespace Renraro.ShopifyConnector.Tests;

/// <summary>
/// The branches and error paths of the sync services that the jobs rest on, against the stand-ins.
/// </summary>
[Collection("RuntimeVariables")]
public class SyncRuleTests
{
    [Fact]
    public async Task AFullSkuSyncLinksBySkuAndDeletesStoreOnlyProducts()
    {
        await using var standIn = await StartAsync(Data(Setting("ProductSyncType", "Add,Update,Delete") + Setting("BigCommerceProductKeyType", "Sku"),
            products: Product(10, Fields("name", "Runner", "sku", "RUN"))));
        // RUN exists in the store before the run and is linked by sku rather than created again,
        // while Old has no source product and is deleted.
        var run = await StoreProduct(standIn, "RUN");
        await StoreProduct(standIn, "Old");

        await (await standIn.Products()).SyncFullProducts();

        // is var p always matches; it only names the single product so that id and name compare as
        // one pair.
        Assert.Equal((run.Id, "Runner"), Assert.Single(await StoreProducts(standIn)) is var p ? (p.Id, p.Name) : default);
    }

    [Fact]
    public async Task AnEmptySkuKeyFailsTheFullRunBeforeAnythingIsWritten()
    {
        await using var standIn = await StartAsync(Data(Setting("BigCommerceProductKeyType", "Sku"),
            products: Product(10, Fields("name", "Runner", "sku", "RUN")) + Product(20, Fields("name", "Walker"))));

        var error = await Assert.ThrowsAsync<Exception>(async () => await (await standIn.Products()).SyncFullProducts());

        // Product 20 has no sku, yet the store is expected to stay empty, so the valid product 10
        // is not written either.
        Assert.Equal("The Product Key is set to Sku, the product sku is empty", error.Message);
        Assert.Empty(await StoreProducts(standIn));
    }

    [Fact]
    public async Task AFailedSkuDeltaLeavesItsWindowToTheNextRun()
    {
        await using var standIn = await StartAsync(Data(Setting("BigCommerceProductKeyType", "Sku"),
            products: Product(10, Fields("name", "Runner", "sku", "RUN")) + Product(20, Fields("name", "Walker"))));
        // One instance serves both runs, so the second delta run still covers the window the
        // failed run left open.
        var runtimeVariables = FreshRuntimeVariables();

        await Assert.ThrowsAsync<Exception>(async () => await (await standIn.Products(runtimeVariables)).SyncDeltaProducts());
        await standIn.SetField(20, "sku", "WALK");
        await (await standIn.Products(runtimeVariables)).SyncDeltaProducts();

        Assert.Equal(new[] { "RUN", "WALK" }, (await StoreProducts(standIn)).Select(p => p.Sku).Order());
    }

    [Fact]
    public async Task AFailedQueuedStoreCallFailsOnlyItsOwnProduct()
    {
        await using var standIn = await StartAsync(Data(products:
            Product(10, Fields("name", "Runner", "sku", "RUN", "channels", "Outlet")) + Product(20, Fields("name", "Walker", "sku", "WALK", "channels", "None"))));
        var products = await standIn.Products();
        // Replaces the storage behind the store client's ChannelAssignmentsApi property with one
        // aimed at /gone, so its calls fail. The swap comes after Products(), so setup still loads
        // the assignments.
        typeof(BigCommerceApiClient).GetField("<ChannelAssignmentsApi>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(standIn.Store, new ChannelAssignmentsApi(standIn.Url + "/gone", "token"));

        await products.SyncFullProducts();

        // Product 10's aggregated error lands in its own SyncMsg while product 20's stays empty.
        Assert.StartsWith("One or more errors occurred.", await standIn.Field(10, "SyncMsg"));
        Assert.Equal("", await standIn.Field(20, "SyncMsg"));
    }

    [Theory]
    [InlineData("Sku")]
    [InlineData("Name")]
    public async Task ADeltaSyncLinksUnlinkedProductsByTheirKey(string key)
    {
        await using var standIn = await StartAsync(Data(Setting("BigCommerceProductKeyType", key),
            products: Product(20, Fields("name", "Walker", "sku", "WALK"))));
        // The store name is WALKER in upper case, so the Name row also expects a match that
        // ignores case.
        var walk = (await standIn.Store.ProductsApi.CreateProductAsync(new ProductBase(name: "WALKER", sku: "WALK", type: TypeEnum.Physical), "", "")).Data;

        await (await standIn.Products()).SyncDeltaProducts();

        // The store product keeps its id and takes the source name.
        Assert.Equal((walk.Id, "Walker"), Assert.Single(await StoreProducts(standIn)) is var p ? (p.Id, p.Name) : default);
    }

    [Fact]
    public async Task CategoriesByNameAreUpdatedInPlaceStoreOnlyOnesDeletedAndAFailureWrittenBack()
    {
        await using var standIn = await StartAsync(Data(Setting("CategorySyncType", "Add,Update,Delete") + Setting("BigCommerceCategoryKeyType", "Name"),
            "<Category id=\"1\" parentid=\"0\">" + Fields("name", "Shoes", "description", "New") + "</Category>" +
            "<Category id=\"2\" parentid=\"1\">" + Fields("description", "No name") + "</Category>" +
            "<Category id=\"3\" parentid=\"1\">" + Fields("name", "Running") + "</Category>"));
        var shoes = (await standIn.Store.CategoriesApi.CreateCategoryAsync(new Category1(parentId: 0, name: "Shoes"))).Data;
        await standIn.Store.CategoriesApi.CreateCategoryAsync(new Category1(parentId: 0, name: "Old"));
        var settings = await standIn.Renraro.GetSettings();

        await new CategoriesService(standIn.Renraro, standIn.Store, settings, standIn.Log, CancellationToken.None).UpdateAndGetCategoriesAsync();

        var store = (await standIn.Store.CategoriesApi.GetCategoriesAsync()).Data;
        // Shoes is updated in place and Old is deleted, while Running is created under the store
        // id of Shoes, its source parent 1.
        Assert.Equal(new[] { "Running", "Shoes" }, store.Select(c => c.Name).Order());
        Assert.Equal(shoes.Id, Assert.Single(store, c => c.Name == "Running").ParentId);
        // Category 2 has no name; its error is written back while category 3 still syncs.
        Assert.Equal("The Category Key is set to Name, the category name is empty", await standIn.Field(2, "SyncMsg"));
        Assert.Equal("", await standIn.Field(3, "SyncMsg"));
    }

    [Fact]
    public async Task NoRunIsScheduledWhenBothFrequenciesAreZero()
    {
        await using var standIn = await StartAsync(Data(Setting("FullSyncFrequencyInMin", "0") + Setting("DeltaSyncFrequencyInMin", "0"),
            products: Product(10, Fields("name", "Runner", "sku", "RUN"))));
        FreshRuntimeVariables();
        using var stop = new CancellationTokenSource();

        var work = new ConnectorWorkerService(standIn.Renraro, standIn.Store, standIn.Log).DoWork(stop.Token);
        // Waits until the worker logs that both frequencies are 0, so cancelling comes after that
        // decision.
        await standIn.Log.WaitFor("are both 0 and therefore the synchronization are disabled");
        stop.Cancel();

        // DoWork ends with OperationCanceledException or a subclass, and nothing reached the
        // store.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => work);
        Assert.Empty(await StoreProducts(standIn));
    }

    [Fact]
    public async Task AnErrorAnswerOfRenraroIsLogged()
    {
        // Renaming the channel in the data makes the client's Test channel unknown to the host.
        await using var standIn = await StartAsync(Data().Replace($"id=\"{Channel}\"", "id=\"Other\""));

        await standIn.Renraro.GetSettings();

        // GetSettings returns instead of throwing, and the error is logged at Error level, which
        // ListLogger puts in front of the message.
        Assert.True(standIn.RenraroLog.Has($"Error: Unknown channel '{Channel}'"));
    }
}
