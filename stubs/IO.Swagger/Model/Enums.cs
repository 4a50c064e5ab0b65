// Replaces the store's generated API client: the product and category enums. Member names are the
// store values without underscores, first letter capitalised; they travel as the store values.
using System.Runtime.Serialization;

namespace IO.Swagger.Model;

/// <summary>
/// Members here count from 0, so default(TypeEnum) is Physical; the generated enums start at 1.
/// </summary>
public enum TypeEnum
{
    [EnumMember(Value = "physical")] Physical,
    [EnumMember(Value = "digital")] Digital,
}

public enum InventoryTrackingEnum
{
    [EnumMember(Value = "none")] None,
    [EnumMember(Value = "product")] Product,
    [EnumMember(Value = "variant")] Variant,
}

public enum AvailabilityEnum
{
    [EnumMember(Value = "available")] Available,
    [EnumMember(Value = "disabled")] Disabled,
    [EnumMember(Value = "preorder")] Preorder,
}

public enum GiftWrappingOptionsTypeEnum
{
    [EnumMember(Value = "any")] Any,
    [EnumMember(Value = "none")] None,
    [EnumMember(Value = "list")] List,
}

public enum ConditionEnum
{
    [EnumMember(Value = "New")] New,
    [EnumMember(Value = "Used")] Used,
    [EnumMember(Value = "Refurbished")] Refurbished,
}

public enum OpenGraphTypeEnum
{
    [EnumMember(Value = "product")] Product,
    [EnumMember(Value = "album")] Album,
    [EnumMember(Value = "book")] Book,
    [EnumMember(Value = "drink")] Drink,
    [EnumMember(Value = "food")] Food,
    [EnumMember(Value = "game")] Game,
    [EnumMember(Value = "movie")] Movie,
    [EnumMember(Value = "song")] Song,
    [EnumMember(Value = "tv_show")] Tvshow,
}

public enum DefaultProductSortEnum
{
    [EnumMember(Value = "use_store_settings")] Usestoresettings,
    [EnumMember(Value = "featured")] Featured,
    [EnumMember(Value = "newest")] Newest,
    [EnumMember(Value = "best_selling")] Bestselling,
    [EnumMember(Value = "alpha_asc")] Alphaasc,
    [EnumMember(Value = "alpha_desc")] Alphadesc,
    [EnumMember(Value = "avg_customer_review")] Avgcustomerreview,
    [EnumMember(Value = "price_asc")] Priceasc,
    [EnumMember(Value = "price_desc")] Pricedesc,
}
