/*
 * Represents one variant dimension of a product: its feature name, the caption for the configured
 * culture, and the distinct option values that the product's variants register in it. ToBcModel
 * turns it into a store option and reuses the ids of store values with matching labels.
 * UpdateBcIds copies the ids from the store's reply back onto the dimension and its values, so the
 * variants can refer to them.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using IO.Swagger.Model;
using Renraro.ShopifyConnector.Utils;

namespace Renraro.ShopifyConnector.Model
{
    public class EcVariantDimension
    {
        public int? BcProductId { get; }
        public int? BcOptionId { get; private set; }
        public string FeatureName { get; } = "";
        public string Caption { get; } = "";
        public ProductOptionBase.TypeEnum VariantOptionType { get; } =
            ProductOptionBase.TypeEnum.Radiobuttons;

        public int SortOrder { get; }
        public List<EcVariantOptionValue> VariantOptionValues { get; } = new();

        public EcVariantDimension(int? bcProductId, XElement variantDimension, int sortOrder, IEcSettings ecSettings)
        {
            BcProductId = bcProductId;
            FeatureName = variantDimension.Element("FeatureName")?.Value ?? "";
            // Only a Caption whose culture attribute equals settings.Culture is read; if none
            // matches, Caption is empty.
            Caption = variantDimension
                          .XPathSelectElement($"Captions/Caption[@culture='{ecSettings.Culture}']")
                          ?.Value
                      ?? "";
            SortOrder = sortOrder;

            // The lookup key is the caption, not the feature name; with no entry the type stays
            // Radiobuttons.
            if (ecSettings.VariantOptionsTypes.TryGetValue(Caption, out var variantOptionType))
            {
                VariantOptionType = variantOptionType;
            }
        }

        public ProductOptionFull ToBcModel(ProductOptionFull bcVariantOption)
        {
            // A null bcVariantOption leaves BcOptionId null and gives every value a null id.
            BcOptionId = bcVariantOption?.Id;
            List<ProductOptionOptionValueFull> productOptionOptionValues = new List<ProductOptionOptionValueFull>();

            foreach (var ecVariantOptionValue in VariantOptionValues)
            {
                // Store values are reused by exact, case-sensitive label match; unmatched local
                // values go out with a null id and their own SortOrder.
                var bcVariantOptionOptionValue =
                    bcVariantOption?.OptionValues.Where(ov => ov.Label.Equals(ecVariantOptionValue.Value))
                        .FirstOrDefault();
                productOptionOptionValues.Add(new ProductOptionOptionValueFull(
                    bcVariantOptionOptionValue?.Id,
                    null,
                    ecVariantOptionValue.Value,
                    ecVariantOptionValue.SortOrder));
            }

            return new ProductOptionFull(
                null,
                BcOptionId,
                BcProductId,
                Caption,
                VariantOptionType,
                null,
                SortOrder,
                productOptionOptionValues);
        }

        /// <summary>
        /// Its result is read by EcVariantOptionValue.ToBcModel, so it has to run before the
        /// variants are converted.
        /// </summary>
        public void UpdateBcIds(ProductOptionFull updatedBcVariantOption)
        {
            BcOptionId = updatedBcVariantOption.Id;

            foreach (var variantOptionValue in VariantOptionValues)
            {
                // Values whose label is missing from the store's reply get a null id.
                variantOptionValue.BcOptionValueId = updatedBcVariantOption.OptionValues
                    .FirstOrDefault(ov =>
                        ov.Label.Equals(variantOptionValue.Value, StringComparison.InvariantCulture))
                    ?.Id;
            }
        }

        public static IEnumerable<EcVariantDimension> Parse(
            int? bcProductId,
            IEnumerable<XElement>? variantDimensionElements,
            IEcSettings ecSettings)
        {
            var ecOptions = new List<EcVariantDimension>();
            if (variantDimensionElements != null)
            {
                foreach (var variantDimensionElement in variantDimensionElements)
                {
                    // Taking the count before the add makes SortOrder the 0-based position of the
                    // element.
                    ecOptions.Add(new EcVariantDimension(bcProductId, variantDimensionElement, ecOptions.Count, ecSettings));
                }
            }

            return ecOptions;
        }
    }
}
