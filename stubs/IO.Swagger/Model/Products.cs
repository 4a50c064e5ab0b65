// Replaces the store's generated API client: the product models and the product answers.
namespace IO.Swagger.Model;

/// <summary>The body of a product create; only the members set are sent.</summary>
public class ProductBase(string name = null, TypeEnum? type = null, string sku = null, string description = null,
    float? weight = null, float? width = null, float? depth = null, float? height = null, float? price = null,
    float? costPrice = null, float? retailPrice = null, float? salePrice = null, decimal? mapPrice = null,
    decimal? taxClassId = null, string productTaxCode = null, List<int?> categories = null, int? brandId = null,
    string brandName = null, int? inventoryLevel = null, int? inventoryWarningLevel = null,
    InventoryTrackingEnum? inventoryTracking = null, float? fixedCostShippingPrice = null, bool? isFreeShipping = null,
    bool? isVisible = null, bool? isFeatured = null, List<int?> relatedProducts = null, string warranty = null,
    string binPickingNumber = null, string layoutFile = null, string upc = null, string searchKeywords = null,
    string availabilityDescription = null, AvailabilityEnum? availability = null,
    GiftWrappingOptionsTypeEnum? giftWrappingOptionsType = null, List<int?> giftWrappingOptionsList = null,
    int? sortOrder = null, ConditionEnum? condition = null, bool? isConditionShown = null,
    int? orderQuantityMinimum = null, int? orderQuantityMaximum = null, string pageTitle = null,
    List<string> metaKeywords = null, string metaDescription = null, int? viewCount = null,
    DateTime? preorderReleaseDate = null, string preorderMessage = null, bool? isPreorderOnly = null,
    bool? isPriceHidden = null, string priceHiddenLabel = null, CustomUrlFull customUrl = null,
    OpenGraphTypeEnum? openGraphType = null, string openGraphTitle = null, string openGraphDescription = null,
    bool? openGraphUseMetaDescription = null, bool? openGraphUseProductName = null, bool? openGraphUseImage = null,
    string gtin = null, string mpn = null, int? reviewsRatingSum = null, int? reviewsCount = null,
    int? totalSold = null, List<ProductCustomFieldPut> customFields = null,
    List<AllOfproductBaseBulkPricingRulesItems> bulkPricingRules = null, List<ProductImageFull> images = null,
    List<ProductVideoFull> videos = null, List<ProductVariantFull> variants = null)
{
    public string Name { get; set; } = name;
    public TypeEnum? Type { get; set; } = type;
    public string Sku { get; set; } = sku;
    public string Description { get; set; } = description;
    public float? Weight { get; set; } = weight;
    public float? Width { get; set; } = width;
    public float? Depth { get; set; } = depth;
    public float? Height { get; set; } = height;
    public float? Price { get; set; } = price;
    public float? CostPrice { get; set; } = costPrice;
    public float? RetailPrice { get; set; } = retailPrice;
    public float? SalePrice { get; set; } = salePrice;
    public decimal? MapPrice { get; set; } = mapPrice;
    /// <summary>The store's tax class id is an integer.</summary>
    public int? TaxClassId { get; set; } = (int?)taxClassId;
    public string ProductTaxCode { get; set; } = productTaxCode;
    public List<int?> Categories { get; set; } = categories;
    public int? BrandId { get; set; } = brandId;
    public string BrandName { get; set; } = brandName;
    public int? InventoryLevel { get; set; } = inventoryLevel;
    public int? InventoryWarningLevel { get; set; } = inventoryWarningLevel;
    public InventoryTrackingEnum? InventoryTracking { get; set; } = inventoryTracking;
    public float? FixedCostShippingPrice { get; set; } = fixedCostShippingPrice;
    public bool? IsFreeShipping { get; set; } = isFreeShipping;
    public bool? IsVisible { get; set; } = isVisible;
    public bool? IsFeatured { get; set; } = isFeatured;
    public List<int?> RelatedProducts { get; set; } = relatedProducts;
    public string Warranty { get; set; } = warranty;
    public string BinPickingNumber { get; set; } = binPickingNumber;
    public string LayoutFile { get; set; } = layoutFile;
    public string Upc { get; set; } = upc;
    public string SearchKeywords { get; set; } = searchKeywords;
    public string AvailabilityDescription { get; set; } = availabilityDescription;
    public AvailabilityEnum? Availability { get; set; } = availability;
    public GiftWrappingOptionsTypeEnum? GiftWrappingOptionsType { get; set; } = giftWrappingOptionsType;
    public List<int?> GiftWrappingOptionsList { get; set; } = giftWrappingOptionsList;
    public int? SortOrder { get; set; } = sortOrder;
    public ConditionEnum? Condition { get; set; } = condition;
    public bool? IsConditionShown { get; set; } = isConditionShown;
    public int? OrderQuantityMinimum { get; set; } = orderQuantityMinimum;
    public int? OrderQuantityMaximum { get; set; } = orderQuantityMaximum;
    public string PageTitle { get; set; } = pageTitle;
    public List<string> MetaKeywords { get; set; } = metaKeywords;
    public string MetaDescription { get; set; } = metaDescription;
    public int? ViewCount { get; set; } = viewCount;
    public DateTime? PreorderReleaseDate { get; set; } = preorderReleaseDate;
    public string PreorderMessage { get; set; } = preorderMessage;
    public bool? IsPreorderOnly { get; set; } = isPreorderOnly;
    public bool? IsPriceHidden { get; set; } = isPriceHidden;
    public string PriceHiddenLabel { get; set; } = priceHiddenLabel;
    public CustomUrlFull CustomUrl { get; set; } = customUrl;
    public OpenGraphTypeEnum? OpenGraphType { get; set; } = openGraphType;
    public string OpenGraphTitle { get; set; } = openGraphTitle;
    public string OpenGraphDescription { get; set; } = openGraphDescription;
    public bool? OpenGraphUseMetaDescription { get; set; } = openGraphUseMetaDescription;
    public bool? OpenGraphUseProductName { get; set; } = openGraphUseProductName;
    public bool? OpenGraphUseImage { get; set; } = openGraphUseImage;
    public string Gtin { get; set; } = gtin;
    public string Mpn { get; set; } = mpn;
    public int? ReviewsRatingSum { get; set; } = reviewsRatingSum;
    public int? ReviewsCount { get; set; } = reviewsCount;
    public int? TotalSold { get; set; } = totalSold;
    public List<ProductCustomFieldPut> CustomFields { get; set; } = customFields;
    public List<AllOfproductBaseBulkPricingRulesItems> BulkPricingRules { get; set; } = bulkPricingRules;
    public List<ProductImageFull> Images { get; set; } = images;
    public List<ProductVideoFull> Videos { get; set; } = videos;
    public List<ProductVariantFull> Variants { get; set; } = variants;
}

/// <summary>The body of a product update; the same members as a create, only those set are sent.</summary>
public class ProductPut(string name = null, TypeEnum? type = null, string sku = null, string description = null,
    float? weight = null, float? width = null, float? depth = null, float? height = null, float? price = null,
    float? costPrice = null, float? retailPrice = null, float? salePrice = null, decimal? mapPrice = null,
    decimal? taxClassId = null, string productTaxCode = null, List<int?> categories = null, int? brandId = null,
    string brandName = null, int? inventoryLevel = null, int? inventoryWarningLevel = null,
    InventoryTrackingEnum? inventoryTracking = null, float? fixedCostShippingPrice = null, bool? isFreeShipping = null,
    bool? isVisible = null, bool? isFeatured = null, List<int?> relatedProducts = null, string warranty = null,
    string binPickingNumber = null, string layoutFile = null, string upc = null, string searchKeywords = null,
    string availabilityDescription = null, AvailabilityEnum? availability = null,
    GiftWrappingOptionsTypeEnum? giftWrappingOptionsType = null, List<int?> giftWrappingOptionsList = null,
    int? sortOrder = null, ConditionEnum? condition = null, bool? isConditionShown = null,
    int? orderQuantityMinimum = null, int? orderQuantityMaximum = null, string pageTitle = null,
    List<string> metaKeywords = null, string metaDescription = null, int? viewCount = null,
    DateTime? preorderReleaseDate = null, string preorderMessage = null, bool? isPreorderOnly = null,
    bool? isPriceHidden = null, string priceHiddenLabel = null, CustomUrlFull customUrl = null,
    OpenGraphTypeEnum? openGraphType = null, string openGraphTitle = null, string openGraphDescription = null,
    bool? openGraphUseMetaDescription = null, bool? openGraphUseProductName = null, bool? openGraphUseImage = null,
    string gtin = null, string mpn = null, int? reviewsRatingSum = null, int? reviewsCount = null,
    int? totalSold = null, List<ProductCustomFieldPut> customFields = null,
    List<AllOfproductBaseBulkPricingRulesItems> bulkPricingRules = null, List<ProductImageFull> images = null,
    List<ProductVideoFull> videos = null, List<ProductVariantFull> variants = null)
    : ProductBase(name, type, sku, description, weight, width, depth, height, price, costPrice, retailPrice,
        salePrice, mapPrice, taxClassId, productTaxCode, categories, brandId, brandName, inventoryLevel,
        inventoryWarningLevel, inventoryTracking, fixedCostShippingPrice, isFreeShipping, isVisible, isFeatured,
        relatedProducts, warranty, binPickingNumber, layoutFile, upc, searchKeywords, availabilityDescription,
        availability, giftWrappingOptionsType, giftWrappingOptionsList, sortOrder, condition, isConditionShown,
        orderQuantityMinimum, orderQuantityMaximum, pageTitle, metaKeywords, metaDescription, viewCount,
        preorderReleaseDate, preorderMessage, isPreorderOnly, isPriceHidden, priceHiddenLabel, customUrl,
        openGraphType, openGraphTitle, openGraphDescription, openGraphUseMetaDescription, openGraphUseProductName,
        openGraphUseImage, gtin, mpn, reviewsRatingSum, reviewsCount, totalSold, customFields, bulkPricingRules,
        images, videos, variants);

/// <summary>A product as the store answers it (only the members the connector reads).</summary>
public class ProductFull
{
    public int? Id { get; set; }
    public string Name { get; set; }
    public string Sku { get; set; }
    public DateTime? DateModified { get; set; }
    public bool? IsVisible { get; set; }
    public List<ProductOptionBase> Options { get; set; }
}

public class CustomUrlFull(string url = null, bool? isCustomized = null)
{
    public string Url { get; set; } = url;
    public bool? IsCustomized { get; set; } = isCustomized;
}

/// <summary>Bulk pricing rules are not used; the connector always sends an empty list.</summary>
public class AllOfproductBaseBulkPricingRulesItems
{
}

/// <summary>The answer of GET catalog/products.</summary>
public class InlineResponse200
{
    public List<ProductFull> Data { get; set; } = new();
    public CollectionMeta Meta { get; set; }
}

public class CollectionMeta
{
    public Pagination Pagination { get; set; }
}

public class Pagination
{
    public int? TotalPages { get; set; }
    public int? PerPage { get; set; }
}

/// <summary>The answer of a product create or update.</summary>
public class ProductResponse
{
    public ProductFull Data { get; set; }
}
