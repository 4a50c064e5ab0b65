/*
 * Synchronises categories from the Renraro API into BigCommerce when category mapping is enabled.
 * UpdateAndGetCategoriesAsync fetches both category lists concurrently. For each source category
 * it resolves the BigCommerce id, by name when so configured, and then updates or creates the
 * BigCommerce category according to the sync-type flags. Creates are awaited in loop order, while
 * updates, id write-backs, deletes and deactivations are queued in one shared task list that is
 * waited on at the end. BigCommerce categories that no source category maps to are then deleted or
 * hidden.
 */
using IO.Swagger.Model;
using Newtonsoft.Json;
using RestSharp;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.BigCommerce;
using Renraro.ShopifyConnector.Model;

namespace Renraro.ShopifyConnector.Services
{
    /// <summary>
    /// Keeps no per-run state of its own. Each run writes its results into the EcCategory objects
    /// themselves, through BcCategoryId and BcParentId.
    /// </summary>
    public class CategoriesService
    {
        /// <summary>
        /// Checked once per category in the sync loop.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly IRenraroApiClient _renraroApiClient;
        private readonly IBigCommerceApiClient _bigCommerceApiClient;
        private readonly ILogger<ConnectorWorkerService> _logger;
        private readonly IEcSettings _ecSettings;

        public CategoriesService(
            IRenraroApiClient renraroApiClient,
            IBigCommerceApiClient bigCommerceApiClient,
            IEcSettings ecSettings,
            ILogger<ConnectorWorkerService> logger,
            CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _renraroApiClient = renraroApiClient;
            _bigCommerceApiClient = bigCommerceApiClient;
            _logger = logger;
            _ecSettings = ecSettings;
        }

        public async Task<IEnumerable<EcCategory>> UpdateAndGetCategoriesAsync()
        {
            // Returns before calling either API, so neither side is touched.
            if (!_ecSettings.HasCategoryMapping)
            {
                return new List<EcCategory>();
            }

            _logger.LogDebug("Start syncing Categories");

            // Both requests start before either is awaited, so they run concurrently. A null
            // Renraro result is then replaced by an empty list.
            var renraroCategoriesTask = _renraroApiClient.GetCategories(_ecSettings);
            var bcCategoriesTask =
                _bigCommerceApiClient.CategoriesApi.GetCategoriesAsync();

            var ecCategories = await renraroCategoriesTask ?? new List<EcCategory>();
            // This snapshot is taken before any creates, so the existence check and the delete
            // step only ever see categories that already existed.
            var bcCategories = await bcCategoriesTask;
            var tasksToWaitFor = new List<Task>();

            foreach (var ecCategory in ecCategories)
            {
                // Sits outside the try block, so cancellation leaves the method instead of being
                // logged as a category failure.
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // May overwrite BcCategoryId, which decides the branch below.
                    await findBcCategoryByKey(ecCategory);

                    // A stored id that is missing from the snapshot takes the create path. For
                    // example, BcCategoryId 17 with no category 17 in BigCommerce leads to a new
                    // category, and the new id replaces 17.
                    if (ecCategory.BcCategoryId.HasValue && bcCategories.Data.Any(c => c._Id == ecCategory.BcCategoryId))
                    {
                        updateCategory(tasksToWaitFor, ecCategories, ecCategory);
                    }
                    else
                    {
                        await createCategory(tasksToWaitFor, ecCategories, ecCategory);
                    }


                    if (_ecSettings.UpdateCategorySyncMsg)
                    {
                        await _renraroApiClient.UpdateProductErrorMessage(ecCategory.Id, "");
                    }
                }
                catch (Exception e)
                {
                    // One category's failure is recorded and the loop moves on. Only awaited work
                    // is caught here; queued tasks report their failures later, at WaitAll.
                    _logger.LogError("The category " + ecCategory.Name + " failed with error message: " + e.Message);

                    if (_ecSettings.UpdateCategorySyncMsg)
                    {
                        await _renraroApiClient.UpdateProductErrorMessage(ecCategory.Id, e.Message);
                    }
                }
            }

            _logger.LogDebug($"{ecCategories.Count()} Categories synced");

            if (_ecSettings.CategorySyncType.HasFlag(SyncTypeEnum.Delete) ||
                _ecSettings.CategorySyncType.HasFlag(SyncTypeEnum.Deactivate))
            {
                // Lazy query, evaluated inside the helpers after the loop, so it sees the ids
                // assigned during the loop. A BigCommerce category with id 9 survives only if some
                // EcCategory has BcCategoryId 9.
                var categoriesToDelete =
                    bcCategories.Data.Where(bc => !ecCategories.Select(ec => ec.BcCategoryId).Contains(bc._Id));

                // When both flags are set, Deactivate takes precedence and nothing is deleted.
                if (_ecSettings.CategorySyncType.HasFlag(SyncTypeEnum.Deactivate))
                {
                    deactivateCategory(tasksToWaitFor, categoriesToDelete);
                }
                else if (_ecSettings.CategorySyncType.HasFlag(SyncTypeEnum.Delete))
                {
                    deleteCategory(tasksToWaitFor, categoriesToDelete);
                }
            }

            // Blocks until every queued update, write-back, delete and deactivate finishes. Their
            // exceptions surface here as an AggregateException.
            Task.WaitAll(tasksToWaitFor.ToArray());

            return ecCategories;
        }

        private void deleteCategory(List<Task> tasksToWaitFor, IEnumerable<Category> categoriesToDelete)
        {
            _logger.LogDebug("Delete category ids: " + JsonConvert.SerializeObject(categoriesToDelete));
            // Sends every unmatched id in a single request.
            tasksToWaitFor.Add(_bigCommerceApiClient.CategoriesApi.DeleteCategoriesAsync(
                id: categoriesToDelete.Select(c => c._Id).ToList()));
        }

        private void deactivateCategory(List<Task> tasksToWaitFor, IEnumerable<Category> categoriesToDelete)
        {
            // A null IsVisible counts as hidden, so those categories and already hidden ones get
            // no request.
            var categoriesOnlyWhereVisible = categoriesToDelete.Where(c => c.IsVisible.GetValueOrDefault());
            foreach (var categoryToDeactivate in categoriesOnlyWhereVisible)
            {
                // The body carries only parent, name and visibility, hiding the category while
                // keeping its place in the tree.
                var category = new Category2(
                    parentId: categoryToDeactivate.ParentId,
                    name: categoryToDeactivate.Name,
                    isVisible: false
                );

                _logger.LogDebug(
                    $"Deactivate category id {categoryToDeactivate._Id}: " + JsonConvert.SerializeObject(category));
                tasksToWaitFor.Add(
                    _bigCommerceApiClient.CategoriesApi.UpdateCategoryAsync(category, id: categoryToDeactivate._Id));
            }
        }

        private async Task createCategory(List<Task> tasksToWaitFor, IEnumerable<EcCategory> ecCategories,
            EcCategory category)
        {
            // Without the Add flag the category keeps a null BcCategoryId. Its children then
            // resolve parent 0, and no id is written back.
            if (!_ecSettings.CategorySyncType.HasFlag(SyncTypeEnum.Add))
            {
                return;
            }

            var categoryBody = new Category1(
                parentId: ecCategories?.FirstOrDefault(c => c.Id == category.ParentId)?.BcCategoryId ?? 0,
                name: category.Name,
                description: category.Description,
                views: category.Views,
                sortOrder: category.SortOrder,
                pageTitle: category.PageTitle,
                searchKeywords: category.SearchKeywords,
                metaKeywords: category.MetaKeywords,
                metaDescription: category.MetaDescription,
                layoutFile: category.LayoutFile,
                isVisible: category.IsVisible,
                defaultProductSort: category.DefaultProductSort,
                imageUrl: category.ImageUrl,
                customUrl: category.CustomUrl);

            _logger.LogDebug("Create Category: " + JsonConvert.SerializeObject(categoryBody));
            // Awaited rather than queued, so the new id is stored before later children look up
            // their parent.
            var response = await _bigCommerceApiClient.CategoriesApi.CreateCategoryAsync(categoryBody);
            category.BcCategoryId = response.Data.Id;
            category.BcParentId = response.Data.ParentId;

            updateCategorySyncValues(tasksToWaitFor, category);
        }

        private void updateCategorySyncValues(List<Task> tasksToWaitFor, EcCategory ecCategory)
        {
            if (_ecSettings.UpdateCategorySyncValues)
            {
                // Creates that return no id are not written back.
                if (ecCategory.BcCategoryId != null)
                {
                    tasksToWaitFor.Add(_renraroApiClient.UpdateBcCategoryId(ecCategory));
                }
            }
        }

        private void updateCategory(List<Task> tasksToWaitFor, IEnumerable<EcCategory> ecCategories, EcCategory category)
        {
            // Without the Update flag, a matched category is left unchanged in BigCommerce.
            if (!_ecSettings.CategorySyncType.HasFlag(SyncTypeEnum.Update))
            {
                return;
            }

            Category2 body = new(
                parentId: ecCategories?.FirstOrDefault(c => c.Id == category.ParentId)?.BcCategoryId ?? 0,
                name: category.Name,
                description: category.Description,
                views: category.Views,
                sortOrder: category.SortOrder,
                pageTitle: category.PageTitle,
                searchKeywords: category.SearchKeywords,
                metaKeywords: category.MetaKeywords,
                metaDescription: category.MetaDescription,
                layoutFile: category.LayoutFile,
                isVisible: category.IsVisible,
                defaultProductSort: category.DefaultProductSort,
                imageUrl: category.ImageUrl,
                customUrl: category.CustomUrl);

            _logger.LogDebug($"Update category id {category.BcCategoryId}: " + JsonConvert.SerializeObject(body));
            // Queued rather than awaited, so an error here is not caught by the loop's catch
            // block.
            tasksToWaitFor.Add(_bigCommerceApiClient.CategoriesApi.UpdateCategoryAsync(body, id: category.BcCategoryId));
        }

        private async Task findBcCategoryByKey(EcCategory category)
        {
            switch (_ecSettings.CategoryKeyType)
            {
                case CategoryKeyTypeEnum.Name:
                {
                    if (string.IsNullOrEmpty(category.Name))
                    {
                        throw new Exception("The Category Key is set to Name, the category name is empty");
                    }

                    // Queries BigCommerce filtered by the category name.
                    CategoryBase? bcCategories =
                        await _bigCommerceApiClient.CategoriesApi.GetCategoriesAsync(name: category.Name);
                    var bcCategory = bcCategories.Data.FirstOrDefault();
                    // If several categories share the name, the first one returned is used and a
                    // warning is logged.
                    if (bcCategories.Data.Count > 1)
                    {
                        _logger.LogWarning($"The category name '{category.Name}' is not unique in Big Commerce. The Category '{bcCategory?.Name}' is used as Category.");
                    }

                    // With no match both values become null, so the category is created even if it
                    // had a stored id. Other key types leave the existing ids as they are.
                    category.BcCategoryId = bcCategory?._Id;
                    category.BcParentId = bcCategory?.ParentId;

                    break;
                }
            }
        }
    }
}
