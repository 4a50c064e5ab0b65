/*
 * Builds EcCategory objects from the Category elements of an EC XML reply. Parse walks every
 * Category node, applies the SyncCollection filter from the settings and passes each kept node to
 * the private constructor. The constructor reads the id attributes, maps each named Field onto a
 * property and lets the first image URL override image_url. A node that fails to parse is logged
 * and skipped, so the other categories are still returned. BcCategoryId and BcParentId are the
 * only settable properties.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.Utils;

namespace Renraro.ShopifyConnector.Model;

public class EcCategory
{
    public int Id { get; }

    /// <summary>
    /// Filled from the SyncID field and null when that field is absent;
    /// RenraroApiClient.UpdateBcCategoryId writes it back.
    /// </summary>
    public int? BcCategoryId { get; set; }

    /// <summary>
    ///  [Column("parent_id")]
    /// </summary>
    public int ParentId { get; }

    /// <summary>
    ///  [Column("parent_id")]
    /// </summary>
    public int? BcParentId { get; set; }

    /// <summary>
    ///  [Column("name")]
    /// </summary>
    public string Name { get; } = "";

    /// <summary>
    ///  [Column("description")]
    /// </summary>
    public string? Description { get; } = "";

    /// <summary>
    ///  [Column("views")]
    /// </summary>
    public int? Views { get; }

    /// <summary>
    ///  [Column("sort_order")]
    /// </summary>
    public int? SortOrder { get; }

    public string? PageTitle { get; } = "";

    public List<string>? MetaKeywords { get; } = new();

    public string? MetaDescription { get; } = "";

    public string? LayoutFile { get; } = "";

    public bool? IsVisible { get; }

    public DefaultProductSortEnum? DefaultProductSort { get; }

    public string? ImageUrl { get; } = "";

    public CustomUrlCategory? CustomUrl { get; }

    public string? SearchKeywords { get; } = "";

    private EcCategory(XElement category, ILogger<RenraroApiClient> logger)
    {
        // The id attribute is mandatory: a missing or non-numeric id throws InvalidDataException,
        // which Parse logs before skipping the node.
        if (!int.TryParse(category?.Attribute("id")?.Value, out var id))
            throw new InvalidDataException("The CategoryId is missing");
        Id = id;

        // A missing or non-numeric parentid becomes 0.
        ParentId = int.TryParse(category?.Attribute("parentid")?.Value, out var pId) ? pId : 0;

        var fields = category?.XPathSelectElements("Fields/Field");
        if (!(fields is null))
        {
            foreach (var field in fields)
            {
                var fieldName = field.Attribute("name")?.Value;
                if (!String.IsNullOrEmpty(fieldName))
                    switch (fieldName.ToLower())
                    {
                        // SyncCollection and SyncMsg are accepted without a warning; Parse reads
                        // SyncCollection for filtering.
                        case "synccollection": break;
                        case "syncmsg": break;
                        case "syncid":
                            BcCategoryId = field.ToInt();
                            break;
                        case "name":
                            Name = EcApiParser.ToString(field);
                            break;
                        case "description":
                            Description = EcApiParser.ToString(field);
                            break;
                        case "views":
                            Views = field.ToInt();
                            break;
                        case "sort_order":
                            SortOrder = field.ToInt();
                            break;
                        case "page_title":
                            PageTitle = EcApiParser.ToString(field);
                            break;
                        case "search_keywords":
                            // Multiple values are joined with commas, so values a and b become
                            // "a,b", while meta_keywords below keeps them as a list.
                            SearchKeywords = String.Join<string>(",", field.Multi(EcApiParser.ToString));
                            break;
                        case "meta_keywords":
                            MetaKeywords = field.Multi(EcApiParser.ToString);
                            break;
                        case "meta_description":
                            MetaDescription = EcApiParser.ToString(field);
                            break;
                        case "layout_file":
                            LayoutFile = EcApiParser.ToString(field);
                            break;
                        case "is_visible":
                            IsVisible = field.ToBool();
                            break;
                        case "default_product_sort":
                            DefaultProductSort = field.ToEnum<DefaultProductSortEnum>();
                            break;
                        case "image_url":
                            ImageUrl = EcApiParser.ToString(field);
                            break;
                        case "custom_url":
                            var url = EcApiParser.ToString(field);
                            // An empty URL leaves CustomUrl null instead of creating an entry.
                            CustomUrl = !String.IsNullOrEmpty(url) ? new CustomUrlCategory(url, true) : null;
                            break;
                        default:
                            // Unknown field names are logged and skipped rather than thrown.
                            logger.LogWarning($"The Category mapping {fieldName} is not allow and ignored");
                            break;
                    }
            }
        }

        // Images for Categories is expressed as a Field - BigCommerce expects the Category to have a URL for the image and not an image - ie. we skip out of the image list
        var images = category?.XPathSelectElements("Images/Image");
        // When any Image element exists, the first image's Url replaces the image_url field, or
        // becomes empty if that image has no Url; with no images the field value stands.
        ImageUrl = images is not null && images.Any() ? images.FirstOrDefault()?.Element("Url")?.Value ?? "" : ImageUrl;
    }


    public static IEnumerable<EcCategory> Parse(XDocument? ecXml, ILogger<RenraroApiClient> logger, IEcSettings ecSettings)
    {
        var categories = new List<EcCategory>();
        if (ecXml == null)
            return categories;

        // //Category matches Category elements at any depth in the reply.
        var categoryNodes = ecXml.XPathSelectElements("//Category");
        foreach (var node in categoryNodes)
        {
            try
            {
                var syncCollection = node?.XPathSelectElements("Fields/Field[@name='SyncCollection']")?.FirstOrDefault()?.Value;
                // When the settings enable the sync collection, a category is kept only if its
                // SyncCollection field exists and is not "false" in any casing. "False" or a
                // missing field drops it, and "true" keeps it; with the setting off, every
                // category is kept.
                if (!ecSettings.HasCategorySyncCollection || (syncCollection is not null && !syncCollection.Equals("false", StringComparison.OrdinalIgnoreCase)))
                    categories.Add(new EcCategory(node, logger));
            }
            catch (Exception e)
            {
                // Only the message is logged, and the category is left out of the result.
                logger.LogError(e.Message);
            }
        }

        return categories;
    }
}
