/*
 * Builds one product variant from an XML variant element: its named fields fill prices, sizes,
 * stock and text properties, and its variant instances become option values shared with the
 * product's dimensions. Parse creates one variant per element against a single dimension list, so
 * each dimension's VariantOptionValues gathers the distinct values of all variants in the order
 * they first appear. ToBcModel then maps the variants to store variant models and, when a store
 * variant with the same SKU matches, adopts its id. GetToBeDelete uses those adopted ids to find
 * store variants that no local variant claims, so it depends on ToBcModel having run first.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.Utils;

namespace Renraro.ShopifyConnector.Model
{
    /// <summary>
    /// Id and the store ids may stay null, and the string properties start as empty strings;
    /// ImageUrl is always given a non-null value by the constructor.
    /// </summary>
    public class EcVariant
    {
        /// <summary>
        /// variant.id from EcApi
        /// </summary>
        public int? Id { get; }
        public DateTimeOffset? BcModifiedDate { get; set; }
        /// <summary>
        /// Starts null and is set by ToBcModel when a store variant with the same SKU has as many
        /// option values; GetToBeDelete compares store ids against it.
        /// </summary>
        public int? BcVariantId { get; set; }
        public int? BcProductId { get; }
        public double? CostPrice { get; }
        public double? Price { get; }
        public double? SalePrice { get; }
        public double? RetailPrice { get; }
        public double? Weight { get; }
        public double? Width { get; }
        public double? Height { get; }
        public double? Depth { get; }
        public bool? IsFreeShipping { get; }
        public double? FixedCostShippingPrice { get; }
        public bool? PurchasingDisabled { get; }
        public int? InventoryLevel { get; }
        public int? InventoryWarningLevel { get; }
        public string ImageUrl { get; }
        public string Sku { get; } = "";
        public string PurchasingDisabledMessage { get; } = "";
        public string Upc { get; } = "";
        public string BinPickingNumber { get; } = "";
        public string Gtin { get; } = "";
        public string Mpn { get; } = "";
        public List<EcVariantOptionValue> VariantOptionValues { get; } = new List<EcVariantOptionValue>();

        public EcVariant(int? bcProductId, XElement variant, IEnumerable<EcVariantDimension> variantDimensions,
            IEcSettings settings, ILogger<RenraroApiClient> logger)
        {
            // A missing id attribute, or one that is not an integer, leaves Id null instead of
            // throwing.
            Id = int.TryParse(variant.Attribute("id")?.Value, out var id) ? id : null;
            BcProductId = bcProductId;

            var fieldElements = variant.XPathSelectElements("Fields/Field");
            if (fieldElements != null)
            {
                foreach (XElement fieldElement in fieldElements)
                {
                    var name = fieldElement.Attribute("name")?.Value;
                    // Names are matched case-insensitively by lowercasing. Unknown names fall to
                    // the default and are ignored, and a repeated name overwrites the value read
                    // for the earlier one.
                    switch (name?.ToLower())
                    {
                        #region Common

                        case "syncdate":
                            BcModifiedDate = fieldElement.ToDate();
                            break;
                        case "sku":
                            Sku = EcApiParser.ToString(fieldElement);
                            break;
                        case "cost_price":
                            CostPrice = fieldElement.ToDouble();
                            break;
                        case "price":
                            Price = fieldElement.ToDouble();
                            break;
                        case "sale_price":
                            SalePrice = fieldElement.ToDouble();
                            break;
                        case "retail_price":
                            RetailPrice = fieldElement.ToDouble();
                            break;
                        case "weight":
                            Weight = fieldElement.ToDouble();
                            break;
                        case "width":
                            Width = fieldElement.ToDouble();
                            break;
                        case "height":
                            Height = fieldElement.ToDouble();
                            break;
                        case "depth":
                            Depth = fieldElement.ToDouble();
                            break;
                        case "is_free_shipping":
                            IsFreeShipping = fieldElement.ToBool();
                            break;
                        case "fixed_cost_shipping_price":
                            FixedCostShippingPrice = fieldElement.ToDouble();
                            break;
                        case "purchasing_disabled":
                            PurchasingDisabled = fieldElement.ToBool();
                            break;
                        case "purchasing_disabled_message":
                            PurchasingDisabledMessage = EcApiParser.ToString(fieldElement);
                            break;
                        case "upc":
                            Upc = EcApiParser.ToString(fieldElement);
                            break;
                        case "inventory_level":
                            InventoryLevel = fieldElement.ToInt();
                            break;
                        case "inventory_warning_level":
                            InventoryWarningLevel = fieldElement.ToInt();
                            break;
                        case "bin_picking_number":
                            BinPickingNumber = EcApiParser.ToString(fieldElement);
                            break;
                        // Whatever is read here is replaced by the image lookup at the end of the
                        // constructor.
                        case "image_url":
                            ImageUrl = EcApiParser.ToString(fieldElement);
                            break;
                        case "gtin":
                            Gtin = EcApiParser.ToString(fieldElement);
                            break;
                        case "mpn":
                            Mpn = EcApiParser.ToString(fieldElement);
                            break;
                        default:
                            break;

                        #endregion
                    }
                }
            }


            // Each VariantInstance ties this variant to one dimension through DimensionName and
            // carries its value in a Field child.
            var instancesElements = variant?.XPathSelectElements("VariantInstances/VariantInstance");
            if (instancesElements != null)
            {
                foreach (var variantInstanceEcElement in instancesElements)
                {
                    //value has to be sandwiched between start Field and end, and not in side variantInstance start and end because we want the fallback value plus culture
                    var dimensionName = variantInstanceEcElement.Element("DimensionName")?.Value;
                    // Matching against FeatureName is exact and case-sensitive. An instance whose
                    // dimension is not in the list is logged and skipped, so the variant has one
                    // option value fewer. The SKU in the message comes from the field loop above,
                    // or is empty if there was no sku field.
                    var variantDimension = variantDimensions.FirstOrDefault(v => v.FeatureName.Equals(dimensionName));
                    if (variantDimension == null)
                    {
                        logger.LogError(
                            $"The Variant '{Sku}' can not find the 'DimensionName' in the mapping");
                        continue;
                    }

                    var variantValueElement = variantInstanceEcElement.Element("Field");
                    string value = "";
                    var mapping =
                        settings.Mappings.FirstOrDefault(m => m.FeatureName.Equals(variantDimension.FeatureName));

                    // With a settings mapping for this feature, the Field is formatted for the
                    // configured culture. Without a mapping the raw text is used, and a missing
                    // Field gives an empty string.
                    if (mapping != null && variantValueElement != null)
                    {
                        value = variantValueElement.ToFormattedString(settings.Culture, mapping);
                    }
                    else
                    {
                        value = variantValueElement?.Value ?? "";
                    }

                    //Check if an option for this already exists.
                    EcVariantOptionValue? variantOptionValue =
                        variantDimension.VariantOptionValues.FirstOrDefault(x =>
                            x.Value.Equals(value, StringComparison.InvariantCulture));
                    // Values are deduplicated per dimension with an invariant-culture comparison,
                    // so variants with the same value share one EcVariantOptionValue object, and
                    // an id later written to it is seen by all of them.
                    if (variantOptionValue == null)
                    {
                        // SortOrder is the dimension's value count before the add. If the first
                        // variant has Red and the second Blue, Red gets 0 and Blue 1; a third
                        // variant with Red reuses the object holding 0.
                        variantOptionValue = new EcVariantOptionValue(variantDimension, value,
                            variantDimension.VariantOptionValues.Count);
                        variantDimension.VariantOptionValues.Add(variantOptionValue);
                    }

                    // The variant keeps one value per matched instance, in instance order.
                    VariantOptionValues.Add(variantOptionValue);
                }
            }

            // The Url of the first Images/Image becomes ImageUrl, replacing any image_url field.
            // With no image or no Url element it is an empty string.
            ImageUrl = variant?.XPathSelectElements("Images/Image")?.FirstOrDefault()?.Element("Url")?.Value ?? "";
        }

        /// <summary>
        /// Each variant adds its option values to the dimensions passed in, so after the call those
        /// dimension objects hold the distinct values of every variant, in element order.
        /// </summary>
        public static IEnumerable<EcVariant> Parse(
            int? bcProductId,
            IEnumerable<EcVariantDimension> variantDimensions,
            IEnumerable<XElement>? variants,
            IEcSettings ecSettings,
            ILogger<RenraroApiClient> logger)
        {
            var ecVariants = new List<EcVariant>();
            // A null or empty sequence gives an empty list, never null.
            if (variants != null && variants.Any())
            {
                foreach (var variantElement in variants)
                {
                    ecVariants.Add(new EcVariant(bcProductId, variantElement, variantDimensions, ecSettings, logger));
                }
            }

            return ecVariants;
        }


        /// <summary>
        /// The result follows the order of ecVariants; a null input gives an empty list.
        /// </summary>
        public static List<ProductVariantFull> ToBcModel(IEnumerable<EcVariant>? ecVariants, VariantCollectionResponse bcVariants = null)
        {
            var bcModel = new List<ProductVariantFull>();

            if (ecVariants != null)
            {
                foreach (var ecVariant in ecVariants)
                {
                    // Store variants are matched by exact, case-sensitive SKU, and the first match
                    // wins. With no bcVariants or no match, bcVariant is null and the count
                    // comparison below is false.
                    var bcVariant = bcVariants?.Data?.Where(v => v.Sku.Equals(ecVariant.Sku)).FirstOrDefault();
                    // Value ids come from each value's BcOptionValueId, which
                    // EcVariantDimension.UpdateBcIds sets; if it has not run, they stay null.
                    var optionValues = EcVariantOptionValue.ToBcModel(ecVariant.VariantOptionValues);
                    // The store id is adopted when the option value count matches, whether or not
                    // an option value changed; otherwise BcVariantId keeps whatever value it
                    // already had.
                    if (optionValues.Count == bcVariant?.OptionValues.Count)
                    {
                        ecVariant.BcVariantId = bcVariant.Id;
                    }                
                    
                    // BcVariantId can still be null here, which gives a store model without an id.
                    bcModel.Add(new ProductVariantFull(
                        ecVariant.BcVariantId,
                        ecVariant.BcProductId,
                        ecVariant.Sku,
                        optionValues,
                        null,
                        null,
                        ecVariant.CostPrice,
                        ecVariant.Price,
                        ecVariant.SalePrice,
                        ecVariant.RetailPrice,
                        ecVariant.Weight,
                        ecVariant.Width,
                        ecVariant.Height,
                        ecVariant.Depth,
                        ecVariant.IsFreeShipping,
                        ecVariant.FixedCostShippingPrice,
                        ecVariant.PurchasingDisabled,
                        ecVariant.PurchasingDisabledMessage,
                        ecVariant.Upc,
                        ecVariant.InventoryLevel,
                        ecVariant.InventoryWarningLevel,
                        ecVariant.BinPickingNumber,
                        ecVariant.Mpn,
                        ecVariant.ImageUrl,
                        ecVariant.Gtin));
                }
            }

            return bcModel;
        }

        /// <summary>
        /// Returns the store variants whose Id equals no local BcVariantId. With store ids 10, 11
        /// and 12 and local ids 10 and null, it returns 11 and 12. An empty ecVariants returns
        /// every store variant, while a null argument returns an empty list.
        /// </summary>
        public static List<ProductVariantFull> GetToBeDelete(IEnumerable<EcVariant>? ecVariants,
            VariantCollectionResponse? bcVariants)
        {
            List<ProductVariantFull> bcModel = new List<ProductVariantFull>();
            if (ecVariants != null && bcVariants != null)
            {
                bcModel = bcVariants.Data
                    .Where(bc => !ecVariants.Any(ec => ec.BcVariantId == bc.Id))
                    .ToList();
            }

            return bcModel;
        }
    }
}
