// Replaces the store's generated API client: product variants, options and option values.
using System.Runtime.Serialization;

namespace IO.Swagger.Model;

public class ProductVariantFull(int? id, int? productId, string sku, List<ProductVariantOptionValueFull> optionValues,
    int? skuId, double? calculatedPrice, double? costPrice, double? price, double? salePrice, double? retailPrice,
    double? weight, double? width, double? height, double? depth, bool? isFreeShipping,
    double? fixedCostShippingPrice, bool? purchasingDisabled, string purchasingDisabledMessage, string upc,
    int? inventoryLevel, int? inventoryWarningLevel, string binPickingNumber, string mpn, string imageUrl, string gtin)
{
    public int? Id { get; set; } = id;
    public int? ProductId { get; set; } = productId;
    public string Sku { get; set; } = sku;
    /// <summary>
    /// A null optionValues becomes an empty list here; the generated model does not substitute one.
    /// </summary>
    public List<ProductVariantOptionValueFull> OptionValues { get; set; } = optionValues ?? new();
    public int? SkuId { get; set; } = skuId;
    public double? CalculatedPrice { get; set; } = calculatedPrice;
    public double? CostPrice { get; set; } = costPrice;
    public double? Price { get; set; } = price;
    public double? SalePrice { get; set; } = salePrice;
    public double? RetailPrice { get; set; } = retailPrice;
    public double? Weight { get; set; } = weight;
    public double? Width { get; set; } = width;
    public double? Height { get; set; } = height;
    public double? Depth { get; set; } = depth;
    public bool? IsFreeShipping { get; set; } = isFreeShipping;
    public double? FixedCostShippingPrice { get; set; } = fixedCostShippingPrice;
    public bool? PurchasingDisabled { get; set; } = purchasingDisabled;
    public string PurchasingDisabledMessage { get; set; } = purchasingDisabledMessage;
    public string Upc { get; set; } = upc;
    public int? InventoryLevel { get; set; } = inventoryLevel;
    public int? InventoryWarningLevel { get; set; } = inventoryWarningLevel;
    public string BinPickingNumber { get; set; } = binPickingNumber;
    public string Mpn { get; set; } = mpn;
    public string ImageUrl { get; set; } = imageUrl;
    public string Gtin { get; set; } = gtin;
}

/// <summary>One option value of a variant: which option it belongs to and its label.</summary>
public class ProductVariantOptionValueFull(int? id, int? optionId, string optionDisplayName, string label)
{
    public int? Id { get; set; } = id;
    public int? OptionId { get; set; } = optionId;
    public string OptionDisplayName { get; set; } = optionDisplayName;
    public string Label { get; set; } = label;
}

public class VariantCollectionResponse
{
    public List<ProductVariantFull> Data { get; set; } = new();
}

/// <summary>A variant option as it comes with a product.</summary>
public class ProductOptionBase
{
    /// <summary>
    /// This counts from 0, unlike the generated enum, which starts at 1.
    /// </summary>
    public enum TypeEnum
    {
        [EnumMember(Value = "radio_buttons")] Radiobuttons,
        [EnumMember(Value = "rectangles")] Rectangles,
        [EnumMember(Value = "dropdown")] Dropdown,
        [EnumMember(Value = "product_list")] Productlist,
        [EnumMember(Value = "product_list_with_images")] Productlistwithimages,
        [EnumMember(Value = "swatch")] Swatch,
    }

    public int? Id { get; set; }
    public int? ProductId { get; set; }
    public string DisplayName { get; set; }
    public TypeEnum? Type { get; set; }
    public List<ProductOptionOptionValueFull> OptionValues { get; set; }
}

/// <summary>A variant option as sent to and answered by the options calls.</summary>
public class ProductOptionFull : ProductOptionBase
{
    public ProductOptionFull(string name, int? id, int? productId, string displayName, TypeEnum? type,
        Dictionary<string, object> config, int? sortOrder, List<ProductOptionOptionValueFull> optionValues)
    {
        Name = name;
        Id = id;
        ProductId = productId;
        DisplayName = displayName;
        Type = type;
        Config = config;
        SortOrder = sortOrder;
        // A null optionValues becomes an empty list here, unlike the generated model.
        OptionValues = optionValues ?? new();
    }

    public string Name { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int? SortOrder { get; set; }
}

public class ProductOptionOptionValueFull(int? id, bool? isDefault, string label, int? sortOrder)
{
    public int? Id { get; set; } = id;
    public bool? IsDefault { get; set; } = isDefault;
    public string Label { get; set; } = label;
    public int? SortOrder { get; set; } = sortOrder;
}

public class OptionCollectionResponse
{
    public List<ProductOptionFull> Data { get; set; } = new();
}

/// <summary>The answer of an option create or update.</summary>
public class OptionResponse
{
    public ProductOptionFull Data { get; set; }
}
