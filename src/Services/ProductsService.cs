/*
 * Mirrors products from the Renraro backend into a BigCommerce store, either as a full run
 * (SyncFullProducts) or a delta run (SyncDeltaProducts). Both runs first work out which backend
 * products already exist in the store. They match on name or SKU, or, in Id mode, use the stored
 * store id and modified date. The chosen products then go to syncProducts, which creates or
 * updates each one in turn. Many follow-up writes are not awaited where they start: deletes,
 * variant and channel writes, and write-backs of the store id go into the shared _tasksToWaitFor
 * list, which is drained in batches. A full run ends by hiding or deleting store products that no
 * longer have a backend counterpart.
 */
using IO.Swagger.Api;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.BigCommerce;
using Renraro.ShopifyConnector.Model;

namespace Renraro.ShopifyConnector.Services
{
    public class ProductsService
    {
        /// <summary>
        /// Page size for store reads. The delta-sync and change-check lookups also cut their id or
        /// SKU lists into chunks of this size, so one page answers one chunk.
        /// </summary>
        public const int GetChunkLimit = 250;
        /// <summary>
        /// Number of store product ids sent in one bulk delete request.
        /// </summary>
        public const int DeleteChunkLimit = 250;
        /// <summary>
        /// Number of products sent in one bulk visibility update. For example, 23 visible products
        /// are hidden in requests of 10, 10 and 3.
        /// </summary>
        public const int UpdateChunkLimit = 10;

        /// <summary>
        /// Checked between products and between lookup chunks. A cancellation then surfaces as
        /// OperationCanceledException rather than as a logged product error.
        /// </summary>
        readonly CancellationToken _cancellationToken;
        readonly IRenraroApiClient _renraroApiClient;
        readonly IBigCommerceApiClient _bigCommerceApiClient;
        readonly ILogger<ConnectorWorkerService> _logger;
        /// <summary>
        /// Channel list handed through to the backend product reads.
        /// </summary>
        readonly IEnumerable<ChannelWithoutCurrencies> _channels;
        readonly IEnumerable<EcCategory> _categories;
        /// <summary>
        /// Snapshot of store channel assignments taken before this run. updateChannelAssignments
        /// diffs against it, so assignments written during the run are not reflected in it.
        /// </summary>
        readonly IEnumerable<ProductChannelAssignment> _channelAssignments;
        readonly IEcSettings _ecSettings;
        /// <summary>
        /// Shared with the caller. It holds the modified-time window that delta runs read from and
        /// that both runs move forward.
        /// </summary>
        readonly RuntimeVariables _runtimeVariables;
        /// <summary>
        /// Queue of started but unawaited store and backend writes. Helper methods add to it, and
        /// updateFullProduct and syncProducts wait for it and clear it. Anything left in it is
        /// waited for together with the next product's writes.
        /// </summary>
        readonly List<Task> _tasksToWaitFor = new();

        public ProductsService(IEnumerable<ChannelWithoutCurrencies> channels, IEnumerable<EcCategory> categories,
            IEnumerable<ProductChannelAssignment> channelAssignments, IEcSettings ecSettings,
            IRenraroApiClient renraroApiClient, IBigCommerceApiClient bigCommerceApiClient,
            ILogger<ConnectorWorkerService> logger, RuntimeVariables runtimeVariables,
            CancellationToken cancellationToken)
        {
            _renraroApiClient = renraroApiClient;
            _bigCommerceApiClient = bigCommerceApiClient;
            _logger = logger;
            _channels = channels;
            _categories = categories;
            _channelAssignments = channelAssignments;
            _ecSettings = ecSettings;
            _runtimeVariables = runtimeVariables;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Reads every backend product and every store product, links them by the configured key,
        /// syncs all backend products, then hides or deletes store-only products.
        /// </summary>
        public async Task SyncFullProducts()
        {
            _logger.LogDebug("Start full synchronization of products");

            // Started without await so that the backend read overlaps the store paging below.
            var ecProductsTask = _renraroApiClient.GetProducts(_channels, _categories, _ecSettings);

            _logger.LogDebug("Get page 1 of products");
            // The first page also reports the total page count. For example, 600 products at 250
            // per page give TotalPages 3, so pages 2 and 3 are requested next.
            var bcProducts = await _bigCommerceApiClient.ProductsApi.GetProductsAsync(limit: GetChunkLimit);
            var totalPages = bcProducts.Meta.Pagination.TotalPages;
            var currentPage = 1;

            if (totalPages > currentPage)
            {
                var bcPagination = bcProducts.Meta.Pagination;
                var tasksToGetInChunk = new List<Task<InlineResponse200>>();
                // Pages 2..TotalPages are requested concurrently, each with the page size reported
                // by page 1.
                for (var i = 2; i <= bcPagination.TotalPages; i++)
                {
                    _logger.LogDebug($"Get page {i} of products");
                    tasksToGetInChunk.Add(_bigCommerceApiClient.ProductsApi.GetProductsAsync(page: i,
                        limit: bcPagination.PerPage));
                }

                Task.WaitAll(tasksToGetInChunk.ToArray());

                // Results are appended in request order, so bcProducts.Data ends up in page order
                // after page 1.
                foreach (var response in tasksToGetInChunk)
                {
                    bcProducts.Data.AddRange(response.Result.Data);
                }
            }

            // A null backend result is treated as an empty list. With an empty list, every store
            // product counts as store-only in the final step and is hidden or deleted according to
            // the sync settings.
            var ecProducts = await ecProductsTask ?? new List<EcProduct>();

            if (!_ecSettings.ProductKeyType.Equals(ProductKeyTypeEnum.Id))
            {
                // For name or SKU keys, the delta window is moved so that it ends at the start of
                // this run. The next delta run then reads only changes made after it.
                _runtimeVariables.LastSuccessfulProductsUpdateModifiedFrom =
                    _runtimeVariables.LastSuccessfulProductsUpdateModifiedTo;
                _runtimeVariables.LastSuccessfulProductsUpdateModifiedTo = DateTimeOffset.UtcNow;

                // Links backend products to store ids in memory from the pages already loaded. No
                // per-product lookup is needed here.
                updateBcProductIdByKeyFullSync(ecProducts, bcProducts.Data);
            }
            else
            {
                // In Id mode the backend list is read again and replaces the one from the
                // concurrent read. Its stored store ids serve as the link.
                ecProducts = await _renraroApiClient.GetProducts(_channels, _categories, _ecSettings) ??
                             new List<EcProduct>();
            }


            await syncProducts(ecProducts);
            // Runs after syncProducts, so products created in this run have BcProductId set. In Id
            // mode that keeps them out of the store-only set.
            await deactivateOrDeleteProductsOnlyInBc(ecProducts, bcProducts.Data);
        }

        /// <summary>
        /// Syncs only backend products that changed. For name or SKU keys these come from the
        /// modified-time window; in Id mode they are the products whose store modified date differs
        /// from the stored one, plus any not yet in the store.
        /// </summary>
        public async Task SyncDeltaProducts()
        {
            _logger.LogDebug("Start delta synchronization of products");

            IEnumerable<EcProduct> ecProducts;
            // The read covers (previous To, now]. The window moves forward only once the read and
            // the linking succeed, so a failed run leaves that interval to the next run.
            if (!_ecSettings.ProductKeyType.Equals(ProductKeyTypeEnum.Id))
            {
                var modifiedTo = DateTimeOffset.UtcNow;

                ecProducts = await _renraroApiClient.GetProductsByModifiedInterval(
                                 _runtimeVariables.LastSuccessfulProductsUpdateModifiedTo,
                                 modifiedTo, _channels, _categories,
                                 _ecSettings) ??
                             new List<EcProduct>();

                // Looks up store ids only for products that have none yet, using one request per
                // name or one request per chunk of SKUs.
                await updateBcProductIdByKeyDeltaSync(ecProducts);

                _runtimeVariables.LastSuccessfulProductsUpdateModifiedFrom =
                    _runtimeVariables.LastSuccessfulProductsUpdateModifiedTo;
                _runtimeVariables.LastSuccessfulProductsUpdateModifiedTo = modifiedTo;
            }
            else
            {
                var ecProductsTemp = await _renraroApiClient.GetProducts(_channels, _categories, _ecSettings) ??
                                     new List<EcProduct>();

                // Keeps linked products whose store modified date differs from the stored one, and
                // appends all unlinked products, which will be created.
                ecProducts = await getProductsNeedUpdate(ecProductsTemp);
            }

            _logger.LogDebug($"{ecProducts.Count()} products to be synchronized");

            await syncProducts(ecProducts);
        }

        /// <summary>
        /// Creates or updates each product and waits for its queued writes, so a failure is
        /// attributed to the product that caused it. Other products still run after one fails. Only
        /// cancellation escapes this method; any other exception outside the per-product try is
        /// logged and swallowed.
        /// </summary>
        async Task syncProducts(IEnumerable<EcProduct> ecProducts)
        {
            try
            {
                _logger.LogInformation($"{ecProducts.Count()} products to be synchronized");
                var count = 0;
                foreach (var ecProduct in ecProducts)
                {
                    // This sits outside the per-product try, so cancellation passes the outer
                    // catch and ends the run before anything is hidden, deleted or saved.
                    _cancellationToken.ThrowIfCancellationRequested();

                    count += 1;
                    _logger.LogInformation($"Product {count} out of {ecProducts.Count()}: {ecProduct.Name}");

                    try
                    {
                        // Runs first, so a product that fails validation reaches the catch before
                        // any store call is made.
                        ecProduct.Validate();

                        // A set store id means update. Without one the product is created, and
                        // each path returns early when its sync-type flag is off.
                        if (ecProduct.BcProductId != null)
                        {
                            await updateFullProduct(ecProduct);
                        }
                        else
                        {
                            await createFullProduct(ecProduct);
                        }

                        // Queued deletes, variant writes, channel writes and write-backs must
                        // finish before the product counts as done. If one fails, the exception
                        // lands in the catch below, the queue is cleared and the product is
                        // reported as failed.
                        Task.WaitAll(_tasksToWaitFor.ToArray());
                        _tasksToWaitFor.Clear();

                        if (_ecSettings.UpdateProductSyncMsg)
                            _tasksToWaitFor.Add(_renraroApiClient.UpdateProductErrorMessage(ecProduct.Id, ""));
                    }
                    catch (Exception ex)
                    {
                        // Drops the unfinished writes of the failed product so that they are not
                        // waited on or reported under the next product.
                        _tasksToWaitFor.Clear();
                        _logger.LogError("The product " + ecProduct.Name +
                                         " failed with error message: " + ex.Message);

                        if (_ecSettings.UpdateProductSyncMsg)
                            _tasksToWaitFor.Add(_renraroApiClient.UpdateProductErrorMessage(ecProduct.Id, ex.Message));
                    }
                }

                // Waits for the write-back queued by the last product. A failure here is caught by
                // the outer handler and logged.
                Task.WaitAll(_tasksToWaitFor.ToArray());
                _tasksToWaitFor.Clear();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex.Message);
            }

            _logger.LogDebug("End synchronizing products");
        }

        /// <summary>
        /// Creates the product with its custom fields, variants, images and videos in one request,
        /// then fixes option types, writes the new store id back and assigns channels. It does
        /// nothing unless the Add flag is set.
        /// </summary>
        async Task createFullProduct(EcProduct ecProduct)
        {
            if (!_ecSettings.ProductSyncType.HasFlag(SyncTypeEnum.Add))
                return;

            var newCustomFields = EcCustomField.ToBcModel(ecProduct.CustomFields);
            var newVariants = EcVariant.ToBcModel(ecProduct.Variants);

            // Null weight and price are sent as 0, because the create model takes non-nullable
            // floats here. Other fields pass through as they are.
            var productToBeCreated = new ProductBase(
                name: ecProduct.Name,
                type: ecProduct.Type,
                sku: ecProduct.Sku,
                description: ecProduct.Description,
                weight: (float)(ecProduct.Weight ?? 0),
                width: ecProduct.Width,
                depth: ecProduct.Depth,
                height: ecProduct.Height,
                price: (float)(ecProduct.Price ?? 0),
                costPrice: ecProduct.CostPrice,
                retailPrice: ecProduct.RetailPrice,
                salePrice: ecProduct.SalePrice,
                mapPrice: ecProduct.MapPrice,
                taxClassId: ecProduct.TaxClassId,
                productTaxCode: ecProduct.ProductTaxCode,
                categories: ecProduct.Categories,

                brandId: null, brandName: ecProduct.BrandName,
                inventoryLevel: ecProduct.InventoryLevel,
                inventoryWarningLevel: ecProduct.InventoryWarningLevel,
                inventoryTracking: ecProduct.InventoryTracking,
                fixedCostShippingPrice: ecProduct.FixedCostShippingPrice,
                isFreeShipping: ecProduct.IsFreeShipping,
                isVisible: ecProduct.IsVisible,
                isFeatured: ecProduct.IsFeatured,
                relatedProducts: ecProduct.RelatedProducts,
                warranty: ecProduct.Warranty,
                binPickingNumber: ecProduct.BinPickingNumber,
                layoutFile: ecProduct.LayoutFile,
                upc: ecProduct.Upc,
                searchKeywords: ecProduct.SearchKeywords,
                availabilityDescription: ecProduct.AvailabilityDescription,
                availability: ecProduct.Availability,
                giftWrappingOptionsType: ecProduct.GiftWrappingOptionsType,
                giftWrappingOptionsList: ecProduct.GiftWrappingOptionsList,
                sortOrder: ecProduct.SortOrder,
                condition: ecProduct.Condition,
                isConditionShown: ecProduct.IsConditionShown,
                orderQuantityMinimum: ecProduct.OrderQuantityMinimum,
                orderQuantityMaximum: ecProduct.OrderQuantityMaximum,
                pageTitle: ecProduct.PageTitle,
                metaKeywords: ecProduct.MetaKeywords,
                metaDescription: ecProduct.MetaDescription,
                viewCount: ecProduct.ViewCount,
                preorderReleaseDate: ecProduct.PreorderReleaseDate,
                preorderMessage: ecProduct.PreorderMessage,
                isPreorderOnly: ecProduct.IsPreorderOnly,
                isPriceHidden: ecProduct.IsPriceHidden,
                priceHiddenLabel: ecProduct.PriceHiddenLabel,
                customUrl: ecProduct.CustomUrl,
                openGraphType: ecProduct.OpenGraphType,
                openGraphTitle: ecProduct.OpenGraphTitle,
                openGraphDescription: ecProduct.OpenGraphDescription,
                openGraphUseMetaDescription: ecProduct.OpenGraphUseMetaDescription,
                openGraphUseProductName: ecProduct.OpenGraphUseProductName,
                openGraphUseImage: ecProduct.OpenGraphUseImage,
                gtin: ecProduct.Gtin,
                mpn: ecProduct.Mpn,
                reviewsRatingSum: ecProduct.ReviewsRatingSum,
                reviewsCount: ecProduct.ReviewsCount,
                totalSold: ecProduct.TotalSold,

                customFields: newCustomFields,
                bulkPricingRules: ecProduct.BulkPricingRules,
                images: ecProduct.Images.ToBcModel(),
                videos: ecProduct.Videos.ToBcModel(),
                variants: newVariants);

            _logger.LogDebug("Create product: " + JsonConvert.SerializeObject(productToBeCreated));
            var response =
                await _bigCommerceApiClient.ProductsApi.CreateProductAsync(productToBeCreated, "", "");

            // With a null response, BcProductId stays null and none of the follow-up writes below
            // is queued.
            ecProduct.BcProductId = response?.Data?.Id;
            ecProduct.BcModifiedDate = response?.Data?.DateModified;
            if (response != null)
            {
                updateProductSyncValues(ecProduct, response.Data.Id, response.Data.DateModified);
                
                // Option types are set from the display-name map in settings, using the options
                // returned by the create call.
                updateVariantOptions(_ecSettings, response.Data.Options);
                insertChannelAssignment(ecProduct);
            }
        }

        /// <summary>
        /// Updates an existing product in three stages. First it fetches the store's images,
        /// videos, custom fields, variants and options concurrently and syncs the options. Next it
        /// deletes what the backend no longer has and waits for those deletes. Last it sends the
        /// product PUT and queues variant, channel and option-value cleanup writes. It does nothing
        /// unless the Update flag is set.
        /// </summary>
        async Task updateFullProduct(EcProduct ecProduct)
        {
            if (!_ecSettings.ProductSyncType.HasFlag(SyncTypeEnum.Update))
                return;

            _logger.LogDebug("Get Images, Videos, Custom fields and Variants");
            var bcImagesTask = _bigCommerceApiClient.ProductImagesApi.GetProductImagesAsync(productId: ecProduct.BcProductId);
            var bcVideosTask = _bigCommerceApiClient.ProductVideosApi.GetProductVideosAsync(productId: ecProduct.BcProductId);
            // The store's custom fields are fetched only when the backend product has a custom
            // field list, and variants only when it has at least one. Otherwise null is passed to
            // the pairing helpers below.
            var bcCustomFieldsTask = ecProduct.CustomFields != null
                ? _bigCommerceApiClient.CustomFieldsApi.GetCustomFieldsAsync(productId: ecProduct.BcProductId)
                : null;
            var bcVariantsTask = ecProduct.Variants.Any()
                ? _bigCommerceApiClient.ProductVariantsApi.GetVariantsByProductIdAsync(productId: ecProduct.BcProductId)
                : null;
            var bcVariantOptionsTask = _bigCommerceApiClient.ProductVariantOptionsApi.GetOptionsAsync(productId: ecProduct.BcProductId);

            var bcCustomFields = bcCustomFieldsTask != null ? await bcCustomFieldsTask : null;
            var updatedCustomFields = EcCustomField.ToBcModel(ecProduct.CustomFields, bcCustomFields);
            var customFieldsToBeDelete = EcCustomField.GetToBeDelete(ecProduct.CustomFields, bcCustomFields);

            // Options are created or updated before variants are built, and UpdateBcIds records
            // the store option ids on each dimension.
            await updateVariantOptions(ecProduct, await bcVariantOptionsTask);

            var bcVariants = bcVariantsTask != null ? await bcVariantsTask : null;
            var allVariants = EcVariant.ToBcModel(ecProduct.Variants, bcVariants);
            // Variants without a store id are created separately after the PUT. Variants that
            // already have one travel inside the PUT body.
            var newVariants = allVariants.Where(variants => variants.Id == null);
            var changedVariants = allVariants.Where(variants => variants.Id != null);
            var variantsToBeDelete = EcVariant.GetToBeDelete(ecProduct.Variants, bcVariants);

            var bcImages = await bcImagesTask;
            var newImages = ecProduct.Images.ToBcModel(bcImages);
            var imagesToBeDelete = ecProduct.Images.GetToBeDelete(bcImages);

            var bcVideos = await bcVideosTask;
            var newVideos = ecProduct.Videos.ToBcModel(bcVideos);
            var videosToBeDelete = ecProduct.Videos.GetToBeDelete(bcVideos);

            deleteVariants(ecProduct, variantsToBeDelete);
            deleteCustomFields(ecProduct, customFieldsToBeDelete);
            deleteImages(ecProduct, imagesToBeDelete);
            deleteVideos(ecProduct, videosToBeDelete);

            // The deletes of variants, custom fields, images and videos complete before the
            // product PUT is sent. A failed delete throws here and the PUT is skipped.
            Task.WaitAll(_tasksToWaitFor.ToArray());
            _tasksToWaitFor.Clear();

            var response = await updateProduct(ecProduct, updatedCustomFields, changedVariants, newImages, newVideos);

            // The new store modified date is kept on the product and also queued for write-back. A
            // later Id-mode delta run compares against this date.
            ecProduct.BcModifiedDate = response.Data.DateModified;
            updateProductSyncValues(ecProduct, ecProduct.BcProductId, response.Data.DateModified);
            updateVariants(ecProduct, newVariants);
            updateChannelAssignments(ecProduct);
            // The options task already completed above, so awaiting it again just yields the same
            // result. That result is the option list from before this run's option writes.
            deleteVariantOptions(ecProduct, await bcVariantOptionsTask);
        }

        /// <summary>
        /// Builds the full PUT body from the backend product and sends it for the product's store
        /// id. Unlike create, weight and price are passed as nullable values rather than defaulted
        /// to 0.
        /// </summary>
        async Task<ProductResponse> updateProduct(EcProduct ecProduct, List<ProductCustomFieldPut> updatedCustomFields, IEnumerable<ProductVariantFull> changedVariants, List<ProductImageFull> newImages, List<ProductVideoFull> newVideos)
        {
            var productToUpdate = new ProductPut(
                variants: changedVariants.ToList(),
                name: ecProduct.Name,
                type: ecProduct.Type,
                sku: ecProduct.Sku,
                description: ecProduct.Description,
                weight: ecProduct.Weight,
                width: ecProduct.Width,
                depth: ecProduct.Depth,
                height: ecProduct.Height,
                price: ecProduct.Price,
                costPrice: ecProduct.CostPrice,
                retailPrice: ecProduct.RetailPrice,
                salePrice: ecProduct.SalePrice,
                mapPrice: ecProduct.MapPrice,
                taxClassId: ecProduct.TaxClassId,
                productTaxCode: ecProduct.ProductTaxCode,
                categories: ecProduct.Categories,

                brandId: null, brandName: ecProduct.BrandName,
                inventoryLevel: ecProduct.InventoryLevel,
                inventoryWarningLevel: ecProduct.InventoryWarningLevel,
                inventoryTracking: ecProduct.InventoryTracking,
                fixedCostShippingPrice: ecProduct.FixedCostShippingPrice,
                isFreeShipping: ecProduct.IsFreeShipping,
                isVisible: ecProduct.IsVisible,
                isFeatured: ecProduct.IsFeatured,
                relatedProducts: ecProduct.RelatedProducts,
                warranty: ecProduct.Warranty,
                binPickingNumber: ecProduct.BinPickingNumber,
                layoutFile: ecProduct.LayoutFile,
                upc: ecProduct.Upc,
                searchKeywords: ecProduct.SearchKeywords,
                availabilityDescription: ecProduct.AvailabilityDescription,
                availability: ecProduct.Availability,
                giftWrappingOptionsType: ecProduct.GiftWrappingOptionsType,
                giftWrappingOptionsList: ecProduct.GiftWrappingOptionsList,
                sortOrder: ecProduct.SortOrder,
                condition: ecProduct.Condition,
                isConditionShown: ecProduct.IsConditionShown,
                orderQuantityMinimum: ecProduct.OrderQuantityMinimum,
                orderQuantityMaximum: ecProduct.OrderQuantityMaximum,
                pageTitle: ecProduct.PageTitle,
                metaKeywords: ecProduct.MetaKeywords,
                metaDescription: ecProduct.MetaDescription,
                viewCount: ecProduct.ViewCount,
                preorderReleaseDate: ecProduct.PreorderReleaseDate,
                preorderMessage: ecProduct.PreorderMessage,
                isPreorderOnly: ecProduct.IsPreorderOnly,
                isPriceHidden: ecProduct.IsPriceHidden,
                priceHiddenLabel: ecProduct.PriceHiddenLabel,
                customUrl: ecProduct.CustomUrl,
                openGraphType: ecProduct.OpenGraphType,
                openGraphTitle: ecProduct.OpenGraphTitle,
                openGraphDescription: ecProduct.OpenGraphDescription,
                openGraphUseMetaDescription: ecProduct.OpenGraphUseMetaDescription,
                openGraphUseProductName: ecProduct.OpenGraphUseProductName,
                openGraphUseImage: ecProduct.OpenGraphUseImage,
                gtin: ecProduct.Gtin,
                mpn: ecProduct.Mpn,
                reviewsRatingSum: ecProduct.ReviewsRatingSum,
                reviewsCount: ecProduct.ReviewsCount,
                totalSold: ecProduct.TotalSold,

                customFields: updatedCustomFields,
                bulkPricingRules: ecProduct.BulkPricingRules,
                images: newImages,
                videos: newVideos);

            _logger.LogDebug($"Update product id {ecProduct.BcProductId}: " + JsonConvert.SerializeObject(productToUpdate));
            return await _bigCommerceApiClient.ProductsApi.UpdateProductAsync(productToUpdate, id: ecProduct.BcProductId);
        }

        /// <summary>
        /// For each variant dimension, finds the store option whose display name equals the
        /// dimension caption ignoring case, then creates it, updates it, or only takes its ids.
        /// Each create or update is awaited in turn.
        /// </summary>
        async Task updateVariantOptions(EcProduct ecProduct, OptionCollectionResponse bcVariantOptions)
        {
            foreach (var variantDimension in ecProduct.VariantDimensions)
            {
                // A null Data list gives no match, so every dimension is then created as a new
                // option.
                var bcCurrentVariantOption = bcVariantOptions.Data?
                    .Where(v => v.DisplayName.Equals(variantDimension.Caption, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                var bcOptionModel = variantDimension.ToBcModel(bcCurrentVariantOption);

                if (bcOptionModel.Id != null)
                {
                    // A known option is rewritten only when at least one of its values lacks a
                    // store id. The ids assigned to the new values come from the response.
                    if (bcOptionModel.OptionValues.Any(ov => ov.Id == null))
                    {
                        _logger.LogDebug("Update variant option: " + JsonConvert.SerializeObject(bcOptionModel));
                        var response = await _bigCommerceApiClient.ProductVariantOptionsApi.UpdateOptionAsync(bcOptionModel, productId: ecProduct.BcProductId, id: bcOptionModel.Id);
                        variantDimension.UpdateBcIds(response.Data);
                    }
                    else
                    {
                        // All values already exist, so no call is made and the ids are taken from
                        // the built model.
                        variantDimension.UpdateBcIds(bcOptionModel);
                    }
                }
                else
                {
                    var response = await _bigCommerceApiClient.ProductVariantOptionsApi.CreateOptionAsync(bcOptionModel, productId: ecProduct.BcProductId);
                    variantDimension.UpdateBcIds(response.Data);
                }
            }
        }

        /// <summary>
        /// Queues deletes of option values the store has but the dimension no longer lists, and of
        /// whole options that match no dimension's store option id. It relies on
        /// updateVariantOptions having set BcOptionId on each dimension first.
        /// </summary>
        void deleteVariantOptions(EcProduct ecProduct, OptionCollectionResponse bcVariantOptions)
        {

            foreach (var variantDimension in ecProduct.VariantDimensions)
            {
                var bcCurrentVariantOption = bcVariantOptions.Data?
                    .Where(v => v.DisplayName.Equals(variantDimension.Caption, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                var bcOptionModel = variantDimension.ToBcModel(bcCurrentVariantOption);

                // Dimensions that never got a store option id are skipped, because there is no
                // store option to prune values from.
                if (variantDimension.BcOptionId != null)
                {
                    var variantOptionValueToBeDelete = EcVariantOptionValue.GetToBeDelete(variantDimension.VariantOptionValues, bcCurrentVariantOption);

                    _logger.LogDebug($"Delete variant option ids: {JsonConvert.SerializeObject(variantOptionValueToBeDelete)}");

                    foreach (var id in variantOptionValueToBeDelete)
                    {
                        _tasksToWaitFor.Add(_bigCommerceApiClient.ProductVariantOptionOptionValuesApi
                            .DeleteOptionValueByIdAsync("", ecProduct.BcProductId, bcOptionModel.Id, id));
                    }
                }
            }

            // Compares store option ids with the dimensions' BcOptionId values. Any store option
            // left unclaimed, such as an option whose caption was renamed, is deleted.
            var variantOptionsToBeDelete = bcVariantOptions.Data?
                .Where(vo => !ecProduct.VariantDimensions.Select(ecVd => ecVd.BcOptionId).Contains(vo.Id));

            if (variantOptionsToBeDelete != null)
                foreach (var variantOption in variantOptionsToBeDelete)
                {
                    _tasksToWaitFor.Add(_bigCommerceApiClient.ProductVariantOptionsApi
                        .DeleteOptionByIdAsync(productId: ecProduct.BcProductId, optionId: variantOption.Id));
                }
        }

        /// <summary>
        /// Queues the store id and modified-date write-back only when it is enabled in settings and
        /// both values are present.
        /// </summary>
        void updateProductSyncValues(EcProduct ecProduct, int? bcProductId, DateTimeOffset? bcModifiedDate)
        {
            if (_ecSettings.UpdateProductSyncValues && bcProductId != null && bcModifiedDate != null)
                _tasksToWaitFor.Add(_renraroApiClient.UpdateBcProductId(ecProduct, (int)bcProductId,
                    bcModifiedDate.Value));
        }

        /// <summary>
        /// Diffs the product's wanted channel ids against the run-start assignments for its store
        /// id. For example, with store assignments (7,1) and (7,2) and wanted channels {2,3},
        /// assignment (7,1) is deleted and (7,3) is created. A null channel list leaves assignments
        /// untouched.
        /// </summary>
        void updateChannelAssignments(EcProduct ecProduct)
        {
            if (ecProduct.Channels != null)
            {
                var channelsToBeDelete = _channelAssignments.Where(
                    c => c.ProductId == ecProduct.BcProductId && !ecProduct.Channels.Contains(c.ChannelId));

                var bcChannelIds = _channelAssignments
                    .Where(ca => ca.ProductId == ecProduct.BcProductId).Select(ca => ca.ChannelId);
                var channelsToBeCreate = ecProduct.Channels.Where(c => !bcChannelIds.Contains(c));

                if (channelsToBeDelete.Any())
                {
                    _logger.LogDebug($"Delete product channel assignment ids: {JsonConvert.SerializeObject(channelsToBeDelete)}");
                    // The delete call takes parallel comma-separated lists of product ids and
                    // channel ids, one entry per assignment.
                    _tasksToWaitFor.Add(_bigCommerceApiClient.ChannelAssignmentsApi.DeleteProductsChannelAssignmentsAsync(
                        "", String.Join(',', channelsToBeDelete.Select(c => c.ProductId)),
                        String.Join(',', channelsToBeDelete.Select(c => c.ChannelId))));
                }

                if (channelsToBeCreate.Any())
                {
                    var productAssignmentsToBeCreate = new List<ProductChannelAssignment>();
                    productAssignmentsToBeCreate.AddRange(
                        from c in channelsToBeCreate
                        select new ProductChannelAssignment(ecProduct.BcProductId, c));

                    _logger.LogDebug($"Create product channel assignment ids: {JsonConvert.SerializeObject(channelsToBeCreate)}");
                    _tasksToWaitFor.Add(_bigCommerceApiClient.ChannelAssignmentsApi.CreateProductsChannelAssignmentsAsync(
                        productAssignmentsToBeCreate));
                }
            }
        }

        /// <summary>
        /// Queues one write per variant: an update when it has a store id, a create otherwise. When
        /// called from updateFullProduct it only receives variants without an id, so each one is
        /// created.
        /// </summary>
        void updateVariants(EcProduct ecProduct, IEnumerable<ProductVariantFull> updatedVariants)
        {
            foreach (var variant in updatedVariants)
            {
                if (variant.Id != null)
                {
                    _logger.LogDebug($"Update product variant id {variant.Id}: " + JsonConvert.SerializeObject(variant));
                    _tasksToWaitFor.Add(_bigCommerceApiClient.ProductVariantsApi.UpdateVariantAsync(variant, productId: ecProduct.BcProductId, variantId: variant.Id));
                }
                else
                {
                    _logger.LogDebug("Create product variant: " + JsonConvert.SerializeObject(variant));
                    _tasksToWaitFor.Add(_bigCommerceApiClient.ProductVariantsApi.CreateVariantAsync(variant,
                        productId: ecProduct.BcProductId));
                }
            }
        }

        void deleteVariants(EcProduct ecProduct, IEnumerable<ProductVariantFull>? variantsToBeDelete)
        {
            if (variantsToBeDelete != null)
            {
                _logger.LogDebug($"Delete variants ids: {JsonConvert.SerializeObject(variantsToBeDelete)}");
                foreach (var variant in variantsToBeDelete)
                {
                    // Variants with an empty SKU are skipped and stay in the store.
                    if (!string.IsNullOrEmpty(variant.Sku))
                        _tasksToWaitFor.Add(_bigCommerceApiClient.ProductVariantsApi.DeleteVariantByIdAsync(productId: ecProduct.BcProductId, variantId: variant.Id));
                }
            }
        }

        /// <summary>
        /// Skips null video ids, and skips every video when the product has no store id.
        /// </summary>
        void deleteVideos(EcProduct ecProduct, IEnumerable<int?> videosToBeDelete)
        {
            _logger.LogDebug($"Delete video ids: {JsonConvert.SerializeObject(videosToBeDelete)}");
            foreach (var videoId in videosToBeDelete)
            {
                if (ecProduct.BcProductId != null && videoId != null)
                    _tasksToWaitFor.Add(_bigCommerceApiClient.ProductVideosApi.DeleteProductVideoAsync(
                        productId: ecProduct.BcProductId, id: videoId));
            }
        }

        /// <summary>
        /// Queues one delete per image id. No filtering is done here.
        /// </summary>
        void deleteImages(EcProduct ecProduct, List<int> imagesToBeDelete)
        {
            _logger.LogDebug($"Delete image ids: {JsonConvert.SerializeObject(imagesToBeDelete)}");
            foreach (var imageId in imagesToBeDelete)
            {
                _tasksToWaitFor.Add(_bigCommerceApiClient.ProductImagesApi.DeleteProductImageAsync(
                    productId: ecProduct.BcProductId, id: imageId));
            }
        }

        /// <summary>
        /// A null list, as produced when no store custom fields were fetched, queues nothing.
        /// </summary>
        void deleteCustomFields(EcProduct ecProduct, List<CustomField1>? customFieldsToBeDelete)
        {
            if (customFieldsToBeDelete != null)
            {
                _logger.LogDebug($"Delete Custom field ids: {JsonConvert.SerializeObject(customFieldsToBeDelete)}");
                foreach (var customFieldToDelete in customFieldsToBeDelete)
                {
                    _tasksToWaitFor.Add(_bigCommerceApiClient.CustomFieldsApi.DeleteCustomFieldByIdAsync(
                        productId: ecProduct.BcProductId, customfieldId: customFieldToDelete.Id));
                }
            }
        }

        /// <summary>
        /// Pairs backend custom fields with store ones by exact name. It adds one PUT entry per
        /// backend field to updatedCustomFields, using the matched store id or the default when
        /// nothing matches. It returns the store fields whose names the backend no longer has. When
        /// either input is null, the given delete list is returned unchanged.
        /// </summary>
        async static Task<List<CustomField1>?> pairCustomFields(EcProduct ecProduct, Task<InlineResponse2003>? bcCustomFieldsTask,
            List<CustomField1>? customFieldsToBeDelete, List<ProductCustomFieldPut> updatedCustomFields)
        {
            if (bcCustomFieldsTask != null && ecProduct.CustomFields != null)
            {
                var bcCustomFields = await bcCustomFieldsTask;

                foreach (var customField in ecProduct.CustomFields)
                {
                    var customFieldId = bcCustomFields.Data
                        .Where(cf => cf.Name.Equals(customField.Name))
                        .Select(cf => cf.Id)
                        .FirstOrDefault();

                    updatedCustomFields.Add(new ProductCustomFieldPut(customFieldId, customField.Name, customField.Value));
                }

                customFieldsToBeDelete = bcCustomFields.Data.Where(bc =>
                    !ecProduct.CustomFields.Any(ec => ec.Name.Equals(bc.Name))
                ).ToList();
            }

            return customFieldsToBeDelete;
        }

        /// <summary>
        /// Queues a single bulk create covering every channel of a newly created product. A null or
        /// empty channel list sends nothing.
        /// </summary>
        void insertChannelAssignment(EcProduct ecProduct)
        {
            var productChannelAssignments = new List<ProductChannelAssignment>();
            if(ecProduct.Channels!= null)
            {
                foreach (var channelId in ecProduct.Channels)
                {
                    productChannelAssignments.Add(new ProductChannelAssignment(ecProduct.BcProductId, channelId));
                }

                if (productChannelAssignments.Any())
                {
                    _logger.LogDebug($"Create product channel assignments: {JsonConvert.SerializeObject(productChannelAssignments)}");
                    _tasksToWaitFor.Add(_bigCommerceApiClient.ChannelAssignmentsApi.CreateProductsChannelAssignmentsAsync(productChannelAssignments));
                }
            }
        }

        /// <summary>
        /// Sets BcProductId from the loaded store pages by exact, case-sensitive name or SKU. When
        /// several store products match, the first wins; with no match, FirstOrDefault yields the
        /// default id. Any empty key throws before any product is linked. Other key types change
        /// nothing.
        /// </summary>
        void updateBcProductIdByKeyFullSync(IEnumerable<EcProduct> ecProducts, IEnumerable<ProductFull> bcProducts)
        {
            switch (_ecSettings.ProductKeyType)
            {
                case ProductKeyTypeEnum.Name:
                    if (ecProducts.Any(p => string.IsNullOrEmpty(p.Name)))
                        throw new Exception("The Product Key is set to Name, the product name is empty");

                    foreach (var ecProduct in ecProducts)
                        ecProduct.BcProductId = bcProducts.Where(p => p.Name.Equals(ecProduct.Name)).Select(p => p.Id).FirstOrDefault();
                    break;
                case ProductKeyTypeEnum.Sku:
                    if (ecProducts.Any(p => string.IsNullOrEmpty(p.Sku)))
                        throw new Exception("The Product Key is set to Sku, the product sku is empty");

                    foreach (var ecProduct in ecProducts)
                        ecProduct.BcProductId = bcProducts.Where(p => p.Sku.Equals(ecProduct.Sku)).Select(p => p.Id).FirstOrDefault();
                    break;
            }
        }

        /// <summary>
        /// Finds store products with no backend match on the configured key and then hides them or
        /// deletes them. When neither the Deactivate nor the Delete flag is set, nothing is
        /// changed.
        /// </summary>
        async Task deactivateOrDeleteProductsOnlyInBc(IEnumerable<EcProduct> ecProducts, IEnumerable<ProductFull> bcProducts)
        {
            var productsOnlyInBc = new List<ProductFull>();
            switch (_ecSettings.ProductKeyType)
            {
                case ProductKeyTypeEnum.Sku:
                    productsOnlyInBc.AddRange(bcProducts.Where(bc => !ecProducts.Any(ec => ec.Sku.Equals(bc.Sku))));
                    break;
                case ProductKeyTypeEnum.Name:
                    productsOnlyInBc.AddRange(bcProducts.Where(bc => !ecProducts.Any(ec => ec.Name.Equals(bc.Name))));
                    break;
                case ProductKeyTypeEnum.Id:
                    // In Id mode, only backend products that carry a store id count as matches.
                    productsOnlyInBc.AddRange(bcProducts.Where(bc => !ecProducts.Where(ec => ec.BcProductId != null).Any(ec => ec.BcProductId == bc.Id)));
                    break;
            }

            // Deactivate takes precedence: when both flags are set, products are hidden and none
            // are deleted. Only products that are still visible are sent, each marked hidden.
            if (_ecSettings.ProductSyncType.HasFlag(SyncTypeEnum.Deactivate))
            {
                var productsToDeactivate = productsOnlyInBc.Where(bc => bc.IsVisible == true);
                _logger.LogDebug($"{productsToDeactivate.Count()} products to be deactivated");
                foreach (var productsToDeactivateChunk in productsToDeactivate.Chunk(UpdateChunkLimit))
                {
                    // The store product objects are edited in place. Only is_visible is named in
                    // the bulk update, so only that field is meant to change.
                    Array.ForEach(productsToDeactivateChunk, p => p.IsVisible = false);
                    _logger.LogDebug("Deactivate product ids: " + JsonConvert.SerializeObject(productsToDeactivateChunk));
                    await _bigCommerceApiClient.ProductsApi.UpdateProductsAsync("", "", productsToDeactivateChunk.ToList(), "is_visible");

                }
            }
            else if (_ecSettings.ProductSyncType.HasFlag(SyncTypeEnum.Delete))
            {
                _logger.LogDebug($"{productsOnlyInBc.Count()} products to be deleted");
                foreach (var productsOnlyInBcChunk in productsOnlyInBc.Chunk(DeleteChunkLimit))
                {
                    _logger.LogDebug("Delete product ids: " + JsonConvert.SerializeObject(productsOnlyInBcChunk));
                    // Deletes by id in chunks of 250. For example, 600 store-only products are
                    // deleted in requests of 250, 250 and 100.
                    await _bigCommerceApiClient.ProductsApi.DeleteProductsAsync("", idIn: productsOnlyInBcChunk.Select(p => p.Id).ToList());
                }

            }
        }

        /// <summary>
        /// Looks up store ids only for products still missing one. Name mode sends one filtered
        /// request per product; SKU mode sends one request per 250 SKUs. An empty key throws and
        /// stops the run.
        /// </summary>
        async Task updateBcProductIdByKeyDeltaSync(IEnumerable<EcProduct> ecProducts)
        {
            switch (_ecSettings.ProductKeyType)
            {
                case ProductKeyTypeEnum.Name:
                    foreach (var product in ecProducts.Where(p => p.BcProductId == null))
                    {
                        _cancellationToken.ThrowIfCancellationRequested();
                        if (string.IsNullOrEmpty(product.Name))
                            throw new Exception("The Product Key is set to Name, the product name is empty");

                        var bcProducts = await _bigCommerceApiClient.ProductsApi
                            .GetProductsAsync(name: product.Name,
                                includeFields: "name");

                        // The returned products are narrowed to names equal to the backend name
                        // ignoring case. This differs from the case-sensitive name match used in
                        // the full sync.
                        product.BcProductId = bcProducts.Data
                            .Where(p => p.Name.Equals(product.Name, StringComparison.InvariantCultureIgnoreCase))
                            .Select(p => p.Id).FirstOrDefault();
                    }
                    break;

                case ProductKeyTypeEnum.Sku:
                    foreach (var ecProductsChunk in ecProducts.Where(p => p.BcProductId == null).Chunk(GetChunkLimit))
                    {
                        _cancellationToken.ThrowIfCancellationRequested();
                        if (ecProductsChunk.Any(p => string.IsNullOrEmpty(p.Sku)))
                            throw new Exception("The Product Key is set to Sku, the product sku is empty");

                        var ecProductSkus = ecProductsChunk.Select(p => p.Sku).ToList();
                        // The limit equals the chunk size, so one page can hold a match for every
                        // SKU in the chunk.
                        var bcProducts = await _bigCommerceApiClient.ProductsApi.GetProductsAsync(skuIn: ecProductSkus,
                            includeFields: "sku",
                            limit: GetChunkLimit);

                        foreach (var product in ecProductsChunk)
                        {
                            product.BcProductId = bcProducts.Data
                                .Where(p => p.Sku.Equals(product.Sku))
                                .Select(p => p.Id).FirstOrDefault();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fetches only date_modified for linked products, in chunks of 250 ids, and keeps those
        /// whose store date differs from the stored BcModifiedDate. A linked product that the store
        /// does not return is dropped, as is one whose dates are equal.
        /// </summary>
        async Task<IEnumerable<EcProduct>> getProductsNeedUpdate(IEnumerable<EcProduct> ecProducts)
        {
            var result = new List<EcProduct>();
            foreach (var ecProductsChunk in ecProducts.Where(p => p.BcProductId != null).Chunk(GetChunkLimit))
            {
                _cancellationToken.ThrowIfCancellationRequested();
                var ecIds = ecProductsChunk.Select(p => p.BcProductId).ToList();
                _logger.LogDebug("Get product ids: " + JsonConvert.SerializeObject(ecIds));
                var bcProducts = await _bigCommerceApiClient.ProductsApi.GetProductsAsync(idIn: ecIds,
                    includeFields: "date_modified",
                    limit: GetChunkLimit);

                foreach (var product in ecProductsChunk)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    var modifiedProduct = bcProducts.Data.Where(p =>
                        p.Id.Equals(product.BcProductId) &&
                        (DateTimeOffset?)p.DateModified != product.BcModifiedDate).FirstOrDefault();

                    if (modifiedProduct != null)
                        result.Add(product);
                }
            }

            // Unlinked products always need work, so they are appended after the changed ones and
            // later go to creation.
            result.AddRange(ecProducts.Where(p => p.BcProductId == null));
            return result;
        }

        /// <summary>
        /// Sets each option's type to the value that settings map to its display name, and queues
        /// an update only when the type differs. When the map has no entry for a display name,
        /// TryGetValue leaves the default value, and that default is what gets compared and, if it
        /// differs, written.
        /// </summary>
        void updateVariantOptions(IEcSettings ecSettings, List<ProductOptionBase> options)
        {
            if (ecSettings.VariantOptionsTypes.Any() && options != null && options.Any())
            {
                foreach (var option in options)
                {
                    _cancellationToken.ThrowIfCancellationRequested();

                    ecSettings.VariantOptionsTypes.TryGetValue(option.DisplayName, out var variantOptionTypeValue);
                    if (!option.Type.Equals(variantOptionTypeValue))
                    {
                        option.Type = variantOptionTypeValue;

                        _logger.LogDebug($"Update variant option id {option.Id}: " + JsonConvert.SerializeObject(option));
                        _tasksToWaitFor.Add(_bigCommerceApiClient.ProductVariantOptionsApi.UpdateOptionAsync(option,
                            productId: option.ProductId, id: option.Id));
                    }
                }
            }
        }
    }
}
