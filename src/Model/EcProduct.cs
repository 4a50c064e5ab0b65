/*
 * Turns an XML product response into EcProduct objects: Parse picks every Product element under
 * /Response/Result/Channel/Products and builds one EcProduct from each through the private
 * constructor. The constructor reads the id attribute and maps related category ids to
 * BcCategoryId values using the supplied category table. It then walks the Fields/Field elements,
 * sending known field names to typed properties through EcApiParser and keeping unknown names as
 * custom fields, and afterwards parses images, variant dimensions and variants. Channel names are
 * matched against the supplied channel list, with the settings' default channels as fallback.
 * BcModifiedDate combines the product's own sync date with its variants' dates, and Validate
 * rejects products that have variants but no variant dimension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.Utils;

namespace Renraro.ShopifyConnector.Model
{
    /// <summary>
    /// Container for EC Renraro product data 
    /// </summary>
    public class EcProduct
    {
        /// <summary>
        /// Minimum attributes for creating a Renraro Product
        /// </summary>
        private EcProduct(XElement product, IEnumerable<ChannelWithoutCurrencies> bcChannels, IEnumerable<EcCategory> categories, IEcSettings ecSettings, ILogger<RenraroApiClient> logger)
        {
            // Each selection is null only when product is null; in that case the id check below
            // throws before any of them is used.
            var customFields = product?.XPathSelectElements("Fields/Field");

            var dims = product?.XPathSelectElements("VariantDimensions/VariantDimension");

            var xVariants = product?.XPathSelectElements("Variants/Variant");

            var images = product?.XPathSelectElements("Images/Image");

            // Takes the child elements of each RelatedCategory and parses their text as int. The
            // query is lazy, so a non-numeric value raises a FormatException only when the
            // category lookup below enumerates it.
            var relatedCategories = product?.XPathSelectElements("RelatedCategories/RelatedCategory")
                .Elements().Select(c => int.Parse(c.Value));

            var idAsString = product?.Attribute("id")?.Value;

            // A missing, empty or non-integer id attribute stops construction; for example id="42"
            // gives Id 42, while id="abc" throws.
            if (!int.TryParse(idAsString, out var id))
            {
                throw new InvalidDataException("The ProductId is missing");
            }
            Id = id;

            // Resolve categories from table
            if (relatedCategories != null)
            {
                // Keeps only table entries whose Id appears among the related ids, so unknown ids
                // are dropped and the order follows the category table. Example: related ids 3 and
                // 7 with only 7 in the table yields a one-item list holding category 7's
                // BcCategoryId.
                Categories = categories.Where(c => relatedCategories.Contains(c.Id))
                    .Select(c => c.BcCategoryId).ToList();
            }


            // Go thru properties
            if (customFields != null)
            {
                foreach (XElement field in customFields)
                {
                    // A field flagged ignore="true", in any letter case, is skipped entirely and
                    // does not become a custom field.
                    var ignore = field.Attribute("ignore")?.Value;
                    if (ignore != null && ignore.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    var name = field.Attribute("name")?.Value;
                    // Fields without a name attribute are skipped, because the name is both the
                    // switch key and the custom field name.
                    if (string.IsNullOrEmpty(name)) continue;
                    // Lowercasing makes the switch below match names regardless of case; the
                    // original-case name is still used for custom fields.
                    var nameString = name.ToLower();

                    // Every recognised case ends with continue, so only names not listed here fall
                    // through to the custom field list after the switch.
                    switch (nameString)
                    {
                        // Following fields are handled by ecSync
                        case "syncmsg": continue;

                        case "syncid":
                            // BcProductId is read later by the image, video and variant parsing,
                            // so this value has to be set before those calls use it.
                            BcProductId = EcApiParser.ToInt(field);
                            continue;

                        case "syncdate":
                            // Stores the product's own date in the backing field; the getter later
                            // combines it with the variant dates.
                            BcModifiedDate = EcApiParser.ToDate(field);
                            continue;

                        // Following fields are simple properties in the Product object 
                        case "name":
                            Name = EcApiParser.ToString(field);
                            continue;

                        case "type":
                            // An empty or unrecognised type yields null from the parser and falls
                            // back to Physical.
                            Type = EcApiParser.ToEnum<TypeEnum>(field) ?? TypeEnum.Physical;
                            continue;

                        case "weight":
                            Weight = EcApiParser.ToFloat(field);
                            continue;

                        case "price":
                            // Unlike most numeric fields, price becomes 0 instead of null when the
                            // value is missing or unparseable.
                            Price = EcApiParser.ToFloat(field) ?? 0;
                            continue;

                        case "sku":
                            Sku = EcApiParser.ToString(field);
                            continue;

                        case "description":
                            Description = EcApiParser.ToString(field);
                            continue;

                        case "width":
                            // Width also defaults to 0 when missing, while depth and height stay
                            // null.
                            Width = EcApiParser.ToFloat(field) ?? 0;
                            continue;

                        case "depth":
                            Depth = EcApiParser.ToFloat(field);
                            continue;

                        case "height":
                            Height = EcApiParser.ToFloat(field);
                            continue;

                        case "cost_price":
                            CostPrice = EcApiParser.ToFloat(field);
                            continue;

                        case "retail_price":
                            RetailPrice = EcApiParser.ToFloat(field);
                            continue;

                        case "sale_price":
                            SalePrice = EcApiParser.ToFloat(field);
                            continue;

                        case "map_price":
                            MapPrice = EcApiParser.ToDecimal(field);
                            continue;

                        case "tax_class_id":
                            TaxClassId = EcApiParser.ToDecimal(field);
                            continue;

                        case "product_tax_code":
                            ProductTaxCode = EcApiParser.ToString(field);
                            continue;

                        case "brand_name":
                            BrandName = EcApiParser.ToString(field);
                            continue;

                        case "inventory_level":
                            InventoryLevel = EcApiParser.ToInt(field);
                            continue;

                        case "inventory_warning_level":
                            InventoryWarningLevel = EcApiParser.ToInt(field);
                            continue;

                        case "inventory_tracking":
                            InventoryTracking = EcApiParser.ToEnum<InventoryTrackingEnum>(field);
                            continue;

                        case "fixed_cost_shipping_price":
                            FixedCostShippingPrice = EcApiParser.ToFloat(field);
                            continue;

                        case "is_free_shipping":
                            IsFreeShipping = EcApiParser.ToBool(field);
                            continue;

                        case "is_visible":
                            IsVisible = EcApiParser.ToBool(field);
                            continue;

                        case "is_featured":
                            IsFeatured = EcApiParser.ToBool(field);
                            continue;

                        case "related_products":
                            RelatedProducts = EcApiParser.Multi(field, EcApiParser.ToInt);
                            continue;

                        case "warranty":
                            Warranty = EcApiParser.ToString(field);
                            continue;

                        case "bin_picking_number":
                            BinPickingNumber = EcApiParser.ToString(field);
                            continue;

                        case "layout_file":
                            LayoutFile = EcApiParser.ToString(field);
                            continue;

                        case "upc":
                            Upc = EcApiParser.ToString(field);
                            continue;

                        case "search_keywords":
                            SearchKeywords = EcApiParser.ToString(field);
                            continue;

                        case "availability_description":
                            AvailabilityDescription = EcApiParser.ToString(field);
                            continue;

                        case "availability":
                            Availability = EcApiParser.ToEnum<AvailabilityEnum>(field);
                            continue;

                        case "gift_wrapping_options_type":
                            GiftWrappingOptionsType = EcApiParser.ToEnum<GiftWrappingOptionsTypeEnum>(field);
                            continue;

                        case "gift_wrapping_options_list":
                            GiftWrappingOptionsList = EcApiParser.Multi(field, EcApiParser.ToInt);
                            continue;

                        case "sort_order":
                            SortOrder = EcApiParser.ToInt(field);
                            continue;

                        case "condition":
                            Condition = EcApiParser.ToEnum<ConditionEnum>(field);
                            continue;

                        case "is_condition_shown":
                            IsConditionShown = EcApiParser.ToBool(field);
                            continue;

                        case "order_quantity_minimum":
                            OrderQuantityMinimum = EcApiParser.ToInt(field);
                            continue;

                        case "order_quantity_maximum":
                            OrderQuantityMaximum = EcApiParser.ToInt(field);
                            continue;

                        case "page_title":
                            PageTitle = EcApiParser.ToString(field);
                            continue;

                        case "meta_keywords":
                            MetaKeywords = EcApiParser.Multi(field, EcApiParser.ToString);
                            continue;

                        case "meta_description":
                            MetaDescription = EcApiParser.ToString(field);
                            continue;

                        case "view_count":
                            ViewCount = EcApiParser.ToInt(field);
                            continue;

                        case "preorder_release_date":
                            PreorderReleaseDate = EcApiParser.ToDate(field);
                            continue;

                        case "preorder_message":
                            PreorderMessage = EcApiParser.ToString(field);
                            continue;

                        case "is_preorder_only":
                            IsPreorderOnly = EcApiParser.ToBool(field);
                            continue;

                        case "is_price_hidden":
                            IsPriceHidden = EcApiParser.ToBool(field);
                            continue;

                        case "price_hidden_label":
                            PriceHiddenLabel = EcApiParser.ToString(field);
                            continue;

                        case "custom_url":
                            // The URL text is wrapped in a CustomUrlFull, and it replaces the
                            // empty default instance.
                            CustomUrl = new CustomUrlFull(EcApiParser.ToString(field), true);
                            continue;

                        case "open_graph_type":
                            OpenGraphType = EcApiParser.ToEnum<OpenGraphTypeEnum>(field);
                            continue;

                        case "open_graph_title":
                            OpenGraphTitle = EcApiParser.ToString(field);
                            continue;

                        case "open_graph_description":
                            OpenGraphDescription = EcApiParser.ToString(field);
                            continue;

                        case "open_graph_use_meta_description":
                            OpenGraphUseMetaDescription = EcApiParser.ToBool(field);
                            continue;

                        case "open_graph_use_product_name":
                            OpenGraphUseProductName = EcApiParser.ToBool(field);
                            continue;

                        case "open_graph_use_image":
                            OpenGraphUseImage = EcApiParser.ToBool(field);
                            continue;

                        case "gtin":
                            Gtin = EcApiParser.ToString(field);
                            continue;

                        case "mpn":
                            Mpn = EcApiParser.ToString(field);
                            continue;

                        case "reviews_rating_sum":
                            ReviewsRatingSum = EcApiParser.ToInt(field);
                            continue;

                        case "reviews_count":
                            ReviewsCount = EcApiParser.ToInt(field);
                            continue;

                        case "total_sold":
                            TotalSold = EcApiParser.ToInt(field);
                            continue;

                        case "channels":
                            var channelNames = EcApiParser.Multi(field, EcApiParser.ToString);
                            // Once a channels field is present, Channels is set even when no name
                            // matches and the list is empty, so the default channel fallback below
                            // no longer applies.
                            Channels = resolveChannels(bcChannels, channelNames);
                            continue;

                        case "image_url":
                            // Uses BcProductId as it stands at this point in the loop, so it
                            // depends on a syncid field appearing earlier in the field list;
                            // otherwise the value is still null here.
                            Images.AddImageString(BcProductId, field);
                            continue;

                        case "image_urls":
                            Images.AddImageStrings(BcProductId, field);
                            continue;

                        case "videos_youtube":
                            // Like the image fields, this passes whatever BcProductId has been
                            // read so far.
                            Videos.AddVideo(BcProductId, field);
                            continue;
                    }

                    // add custom field
                    CustomFields ??= new List<EcCustomField>();
                    // Unrecognised names become custom fields, keeping the name as written in the
                    // XML, with null passed as the first argument.
                    CustomFields.Add(new EcCustomField(null, name, field, ecSettings));
                }


                // Runs after the field loop, so the Images/Image elements always see the final
                // BcProductId, whatever the order of the fields.
                Images.AddImage(BcProductId, images);

                // https://developer.bigcommerce.com/api-reference/429eee274a251-create-a-product
                VariantDimensions = EcVariantDimension.Parse(BcProductId, dims, ecSettings);
                Variants = EcVariant.Parse(BcProductId, VariantDimensions, xVariants, ecSettings, logger);
            }

            // Default channel
            if (Channels == null)
            {
                // If no channels field was given, the settings' default channel names are resolved
                // instead. Only when the settings have no such list does the product fall back to
                // channel id 1.
                Channels = resolveChannels(bcChannels, ecSettings.DefaultProductChannels) ?? new List<int> { 1 };
            }
        }

        public int Id { get; set; }

        public string Name { get; set; } = "";
        public int? BcProductId { get; set; }

        /// <summary>
        /// Holds the product's own sync date; the public property adds the variant dates on top of
        /// it.
        /// </summary>
        private DateTimeOffset? bcModifiedDate { get; set; }

        public DateTimeOffset? BcModifiedDate
        {
            get
            {
                // Returns null when the product or any of its variants has no sync date, so the
                // product as a whole counts as never synced.
                if (!bcModifiedDate.HasValue || Variants.Any(v => v.BcModifiedDate == null))
                    return null;
                // With no variants, Max over nullable values returns null, the comparison below is
                // false, and the product's own date is returned.
                var maxVariantDate = Variants.Max(v => v.BcModifiedDate);
                // Returns the later of the two dates; for example, a variant synced after the
                // product makes the variant's date the result.
                return maxVariantDate > bcModifiedDate ? maxVariantDate : bcModifiedDate;
            }
            set => bcModifiedDate = value;
        }

        public string Sku { get; set; } = "";
        public string Description { get; set; } = "";
        public float? Weight { get; set; }
        public float? Width { get; set; }
        public float? Depth { get; set; }
        public float? Height { get; set; }
        public float? Price { get; set; }
        public float? CostPrice { get; set; }
        public float? RetailPrice { get; set; }
        public float? SalePrice { get; set; }
        public decimal? MapPrice { get; set; }
        public decimal? TaxClassId { get; set; }
        public string ProductTaxCode { get; set; } = "";
        public int? BrandId { get; set; }

        public string? BrandName { get; set; }
        public int? InventoryLevel { get; set; }
        public int? InventoryWarningLevel { get; set; }
        public float? FixedCostShippingPrice { get; set; }
        public bool? IsFreeShipping { get; set; }
        public bool? IsVisible { get; set; }
        public bool? IsFeatured { get; set; }
        public int? SortOrder { get; set; }
        /// <summary>
        /// Stays empty when the product element has no RelatedCategories section.
        /// </summary>
        public List<int?> Categories { get; set; } = new();
        public List<int?> RelatedProducts { get; set; } = new();
        public List<int?> GiftWrappingOptionsList { get; set; } = new();
        public bool? IsConditionShown { get; set; }
        public int? OrderQuantityMinimum { get; set; }
        public int? OrderQuantityMaximum { get; set; }
        public int? ViewCount { get; set; }
        public DateTime? PreorderReleaseDate { get; set; }
        public bool? IsPreorderOnly { get; set; }
        public bool? IsPriceHidden { get; set; }
        public bool? OpenGraphUseMetaDescription { get; set; }
        public bool? OpenGraphUseProductName { get; set; }
        public bool? OpenGraphUseImage { get; set; }

        public int? ReviewsRatingSum { get; set; }

        public int? ReviewsCount { get; set; }
        public int? TotalSold { get; set; }

        public string Warranty { get; set; } = "";
        public string BinPickingNumber { get; set; } = "";
        public string LayoutFile { get; set; } = "";
        public string Upc { get; set; } = "";
        public string SearchKeywords { get; set; } = "";
        public string AvailabilityDescription { get; set; } = "";
        public string PageTitle { get; set; } = "";
        public List<string> MetaKeywords { get; set; } = new();
        public string MetaDescription { get; set; } = "";
        public string PreorderMessage { get; set; } = "";
        public string PriceHiddenLabel { get; set; } = "";

        public CustomUrlFull CustomUrl { get; set; } = new();
        public string OpenGraphTitle { get; set; } = "";
        public string OpenGraphDescription { get; set; } = "";
        public string Gtin { get; set; } = "";
        public string Mpn { get; set; } = "";

        public List<AllOfproductBaseBulkPricingRulesItems> BulkPricingRules { get; } = new();
        /// <summary>
        /// Remains null until the first field that no switch case recognises.
        /// </summary>
        public List<EcCustomField>? CustomFields { get; set; }

        public EcImages Images { get; set; } = new();
        public EcVideos Videos { get; set; } = new();
        /// <summary>
        /// Physical applies both when no type field exists and when the type field cannot be
        /// parsed.
        /// </summary>
        public TypeEnum Type { get; set; } = TypeEnum.Physical;
        public InventoryTrackingEnum? InventoryTracking { get; set; }
        public IEnumerable<EcVariantDimension> VariantDimensions { get; set; } = new List<EcVariantDimension>();
        public IEnumerable<EcVariant> Variants { get; set; } = new List<EcVariant>();
        public AvailabilityEnum? Availability { get; set; }
        public GiftWrappingOptionsTypeEnum? GiftWrappingOptionsType { get; set; }
        public ConditionEnum? Condition { get; set; }
        public OpenGraphTypeEnum? OpenGraphType { get; set; }
        /// <summary>
        /// Holds channel ids, not names; it is filled either from the product's channels field or
        /// from the fallback at the end of the constructor.
        /// </summary>
        public List<int>? Channels { get; set; }

        public void Validate()
        {
            // Variants cannot be created without at least one variant dimension, so this case
            // fails early with the product name and variant count in the message.
            if (!VariantDimensions.Any() && Variants.Any())
            {
                throw new Exception(
                    $"The product {Name} has {Variants.Count()} variants, but no Variant Dimension. The product can not be created without the variant dimension");
            }
        }

        private List<int>? resolveChannels(IEnumerable<ChannelWithoutCurrencies> bcChannels, List<string>? productChannels)
        {
            // Returning null, rather than an empty list, tells the constructor that no names were
            // given so it can apply its fallback.
            if (productChannels == null) return null;

            // Keeps each channel whose name matches any given name, ignoring case in the current
            // culture. Each matching channel appears once, in the order of the channel list; for
            // example, names "Web" and "web" matching the same channel give a single id.
            return bcChannels.Where(c => productChannels.Any(dc => dc.Equals(c.Name, StringComparison.CurrentCultureIgnoreCase))).Select(c => c.Id)
                .ToList();
        }

        /// <summary>
        /// Returns a list of EC products
        /// </summary>
        public static IEnumerable<EcProduct> Parse(XDocument? ecXml, IEnumerable<ChannelWithoutCurrencies> channels, IEnumerable<EcCategory> categories,
            IEcSettings ecSettings, ILogger<RenraroApiClient> logger)
        {
            var result = new List<EcProduct>();

            // A missing document yields an empty list instead of an error.
            if (ecXml == null)
                return result;

            var productElements = ecXml.XPathSelectElements("/Response/Result/Channel/Products/Product");


            // Products are built eagerly, so one product with a bad id throws and no partial list
            // is returned.
            result.AddRange(productElements.Select(productElement => new EcProduct(productElement, channels, categories, ecSettings, logger)));

            return result;
        }
    }
}
