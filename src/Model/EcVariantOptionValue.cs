/*
 * Holds one distinct value of a dimension, shared by every variant that has it, together with the
 * store id it gets once the dimension is synced. ToBcModel turns a variant's values into store
 * references that carry the option and value ids and the dimension caption. GetToBeDelete lists
 * the store value ids that no local value maps to.
 */
using IO.Swagger.Model;

namespace Renraro.ShopifyConnector.Model
{
    public class EcVariantOptionValue
    {
        public int? BcOptionValueId { get; set; }
        public EcVariantDimension? VariantDimension { get; }
        public string Value { get; } = "";
        public int SortOrder { get; }

        public EcVariantOptionValue(EcVariantDimension variantDimension, string value, int sortOrder)
        {
            VariantDimension = variantDimension;
            Value = value;
            SortOrder = sortOrder;
        }

        public static List<ProductVariantOptionValueFull> ToBcModel(List<EcVariantOptionValue> ecVariantOptionValues)
        {
            List<ProductVariantOptionValueFull> bcModel = new List<ProductVariantOptionValueFull>();
            foreach (var variantOptionValue in ecVariantOptionValues)
            {
                bcModel.Add(new ProductVariantOptionValueFull(
                    variantOptionValue.BcOptionValueId,
                    variantOptionValue?.VariantDimension.BcOptionId,
                    variantOptionValue?.VariantDimension.Caption,
                    variantOptionValue?.Value));
            }


            return bcModel;
        }
        
        /// <summary>
        /// With store values 5, 6 and 7 and local ids 5 and null, it returns 6 and 7. A null option
        /// gives an empty list.
        /// </summary>
        public static IEnumerable<int?> GetToBeDelete(List<EcVariantOptionValue> ecVariantOptionValues,
            ProductOptionFull? bcVariantOption)
        {
            List<int?> bcModel = new List<int?>();
            if (bcVariantOption == null)
            {
                return bcModel;
            }
            
            bcModel.AddRange(bcVariantOption.OptionValues 
                .Where(ov => !ecVariantOptionValues.Select(ec => ec.BcOptionValueId).Contains(ov.Id)).Select(ov => ov.Id));

            return bcModel;
        } 
        
    }
}
