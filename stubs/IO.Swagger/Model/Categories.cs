// Replaces the store's generated API client: the category models.
using Newtonsoft.Json;

namespace IO.Swagger.Model;

/// <summary>A category as listed by GET catalog/categories.</summary>
public class Category
{
    [JsonProperty("id")]
    public int? _Id { get; set; }
    public int? ParentId { get; set; }
    public string Name { get; set; }
    public bool? IsVisible { get; set; }
}

/// <summary>The body of a category create; the store's answer fills Id as well.</summary>
public class Category1(int? parentId = null, string name = null, string description = null, int? views = null,
    int? sortOrder = null, string pageTitle = null, string searchKeywords = null, List<string> metaKeywords = null,
    string metaDescription = null, string layoutFile = null, bool? isVisible = null,
    DefaultProductSortEnum? defaultProductSort = null, string imageUrl = null, CustomUrlCategory customUrl = null)
{
    public int? Id { get; set; }
    public int? ParentId { get; set; } = parentId;
    public string Name { get; set; } = name;
    public string Description { get; set; } = description;
    public int? Views { get; set; } = views;
    public int? SortOrder { get; set; } = sortOrder;
    public string PageTitle { get; set; } = pageTitle;
    public string SearchKeywords { get; set; } = searchKeywords;
    public List<string> MetaKeywords { get; set; } = metaKeywords;
    public string MetaDescription { get; set; } = metaDescription;
    public string LayoutFile { get; set; } = layoutFile;
    public bool? IsVisible { get; set; } = isVisible;
    public DefaultProductSortEnum? DefaultProductSort { get; set; } = defaultProductSort;
    public string ImageUrl { get; set; } = imageUrl;
    public CustomUrlCategory CustomUrl { get; set; } = customUrl;
}

/// <summary>The body of a category update; only the members set are sent.</summary>
public class Category2(int? parentId = null, string name = null, string description = null, int? views = null,
    int? sortOrder = null, string pageTitle = null, string searchKeywords = null, List<string> metaKeywords = null,
    string metaDescription = null, string layoutFile = null, bool? isVisible = null,
    DefaultProductSortEnum? defaultProductSort = null, string imageUrl = null, CustomUrlCategory customUrl = null)
    : Category1(parentId, name, description, views, sortOrder, pageTitle, searchKeywords, metaKeywords,
        metaDescription, layoutFile, isVisible, defaultProductSort, imageUrl, customUrl);

public class CustomUrlCategory(string url = null, bool? isCustomized = null)
{
    public string Url { get; set; } = url;
    public bool? IsCustomized { get; set; } = isCustomized;
}

/// <summary>The answer of GET catalog/categories.</summary>
public class CategoryBase
{
    public List<Category> Data { get; set; } = new();
}

/// <summary>The answer of a category create.</summary>
public class CategoryResponse
{
    public Category1 Data { get; set; }
}
