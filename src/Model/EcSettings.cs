using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Renraro.ShopifyConnector.Backend;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Renraro.ShopifyConnector.Model
{
    /// <summary>
    /// Settings in the Channel
    /// </summary>
    public class EcSettings : IEcSettings
    {
        private ProductKeyTypeEnum? productKeyType;
        private CategoryKeyTypeEnum? categoryKeyType;

        /// <summary>
        /// The language which the data should be transfer
        /// </summary>
        public System.Globalization.CultureInfo Culture { get; }

        /// <summary>
        /// The field which the connector needs to identify the Product
        /// </summary>
        public ProductKeyTypeEnum ProductKeyType
        {
            get
            {
                // Without an explicit key type, the default follows the mappings. Id is used only
                // when both SyncID and SyncDate are mapped on the product, otherwise Sku. It is
                // evaluated on each read, so it reflects values set after the settings loop.
                if (productKeyType == null)
                   return UpdateProductSyncValues ? ProductKeyTypeEnum.Id: ProductKeyTypeEnum.Sku;
                else
                    return productKeyType.Value;
            }
        }

        /// <summary>
        /// The field which the connector needs to identify the Category
        /// </summary>
        public CategoryKeyTypeEnum CategoryKeyType
        {
            get
            {
                // Without an explicit key type, Id is used when the category mappings write
                // SyncID, otherwise Name.
                if (categoryKeyType == null)
                   return UpdateCategorySyncValues ? CategoryKeyTypeEnum.Id: CategoryKeyTypeEnum.Name;
                else
                    return categoryKeyType.Value;
            }
        }

        /// <summary>
        /// The scheduled full sync for the products and categories in minutes  
        /// </summary>
        public int FullSyncFrequencyInMin { get; }

        /// <summary>
        /// What sync to do on the categories/CategoryGroups. The type of sync is comma separated. Use 'All' to sync Add, Update and Deactivate  
        /// Options are Add, Update and Deactivate. Default is Add, Update, Deactivate
        /// </summary>
        public SyncTypeEnum CategorySyncType { get; } = SyncTypeEnum.Add | SyncTypeEnum.Update | SyncTypeEnum.Deactivate;

        /// <summary>
        ///  What sync to do on the products. The type of sync is comma separated. Use 'All' to sync Add, Update and Deactivate   
        /// Options are Add, Update and Deactivate. Default is Add, Update, Deactivate
        /// </summary>
        public SyncTypeEnum ProductSyncType { get; } =  SyncTypeEnum.Add | SyncTypeEnum.Update | SyncTypeEnum.Deactivate;

        /// <summary>
        /// The scheduled delta sync for the products and categories in minutes  
        /// </summary>
        public int DeltaSyncFrequencyInMin { get; } = 60;

        /// <summary>
        /// Defined the key of the options which are used for the Variant
        /// </summary>
        public Dictionary<string, ProductOptionBase.TypeEnum> VariantOptionsTypes { get; } = new Dictionary<string, ProductOptionBase.TypeEnum>();

        /// <summary>
        /// The default caption template of the properties. Is used when no caption template is mapped for the property
        /// </summary>
        
        public string BigCommerceCaptionTemplate { get; } = string.Empty;


        /// <summary>
        /// The default value template of the properties. Is used when no value template is mapped for the propert
        /// </summary>
        public string BigCommerceValueTemplate { get; } = string.Empty;

        /// <summary>
        /// The list of channel to push the product to BigCommerce
        /// </summary>
        public List<string> DefaultProductChannels { get; }

        /// <summary>
        /// List of mappings
        /// Direction From to where
        /// Channel -> This Connector
        /// Product -> Product in BigCommerce
        /// Variant -> Variant under the Product
        /// </summary>
        public List<EcMapping> Mappings { get; } = new List<EcMapping>();

        /// <summary>
        /// Is there any Category mapping or not
        /// </summary>
        public bool HasCategoryMapping { get; }

        /// <summary>
        /// Is there a mapping on the Category SyncCollection field or not
        /// </summary>
        public bool HasCategorySyncCollection { get; }

        /// <summary>
        /// Is there a mapping that will update the SyncDataField with the last syncId or not.
        /// </summary>
        public bool UpdateCategorySyncValues { get; }

        /// <summary>
        /// Is there a mapping that will update the SyncDataField with the last syncId or not.
        /// </summary>
        public bool UpdateProductSyncValues { get; }

        /// <summary>
        /// Is there a mapping on the Category SyncMsg field or not
        /// </summary>
        public bool UpdateCategorySyncMsg { get; }

        /// <summary>
        /// Is there a mapping on the Product SyncMsg field or not
        /// </summary>
        public bool UpdateProductSyncMsg { get; }

        /// <summary>
        /// The constructor for the EcSettings
        /// </summary>
        public EcSettings(XDocument settings, ILogger<RenraroApiClient> logger)
        {
            
            foreach (XElement setting in settings.XPathSelectElements("/Response/Result/Channel/Settings/Setting"))
            {
                string? key = setting.Element("Name")?.Value;
                int length = $"{BigCommerceSettingsEnum.BigCommerceVariantOptionsType}".Length;
                // Variant option types arrive as one setting per option, named by the
                // BigCommerceVariantOptionsType prefix plus a separator and the option key. The
                // length check requires at least one character past the prefix, and the comparison
                // is case-sensitive, unlike the enum parse below.
                if (key?.Length > length && key.Substring(0, length).Equals($"{BigCommerceSettingsEnum.BigCommerceVariantOptionsType}"))
                {
                    // Skips the one separator character after the prefix, so
                    // "BigCommerceVariantOptionsType_Color" yields the key "Color". Whatever
                    // character sits there is dropped unchecked.
                    string optionKey = key.Substring(length +1);
                    string? optionTypeValue = setting.Element("Value")?.Value;
                    // A missing, empty or unparsable value is skipped silently and logs no
                    // warning.
                    if (!string.IsNullOrEmpty(optionTypeValue) && Enum.TryParse(optionTypeValue, true, out ProductOptionBase.TypeEnum optionType))
                    {
                        // Dictionary.Add throws ArgumentException when two settings produce the
                        // same option key.
                        VariantOptionsTypes.Add(optionKey, optionType);
                    }
                }
                else if (Enum.TryParse(key, true, out BigCommerceSettingsEnum bigCommerceSetting))
                {
                    // A setting without a Value element is treated as an empty string, so each
                    // case below sees its invalid-input path.
                    string value = setting.Element("Value")?.Value ?? "";

                    switch (bigCommerceSetting)
                    {
                        case BigCommerceSettingsEnum.CategorySyncType:
                            // Once the setting is present, the constructor default is discarded.
                            // An empty value or a list where no entry parses leaves NoSync. Each
                            // valid entry is OR-ed in, so "Add,Update" gives Add | Update.
                            CategorySyncType = SyncTypeEnum.NoSync;
                            foreach (string syncValue in value.Split(','))
                            {
                                if (Enum.TryParse(syncValue, true, out SyncTypeEnum syncType))
                                {
                                    CategorySyncType = CategorySyncType | syncType;
                                }
                                else
                                {
                                    logger.LogWarning($"The CategorySyncType '{syncValue}' is not valid. The '{syncValue}' is ignored");
                                }
                            }
                            break;
                        case BigCommerceSettingsEnum.ProductSyncType:
                            // Same rules as CategorySyncType: present but empty or all invalid
                            // means NoSync.
                            ProductSyncType = SyncTypeEnum.NoSync;
                            foreach (string syncValue in value.Split(','))
                            {
                                if (Enum.TryParse(syncValue, true, out SyncTypeEnum syncType))
                                {
                                    ProductSyncType = ProductSyncType | syncType;
                                }
                                else
                                {
                                    logger.LogWarning($"The ProductSyncType '{syncValue}' is not valid. The '{syncValue}' is ignored");
                                }
                            }
                            break;
                        case BigCommerceSettingsEnum.DeltaSyncFrequencyInMin:
                            // Any integer is accepted, including zero and negatives. On failure
                            // the warning reports the current value, which is the default 60 or an
                            // earlier valid setting.
                            if (int.TryParse(value, out int mins))
                            {
                                DeltaSyncFrequencyInMin = mins;
                            }
                            else
                            {
                                logger.LogWarning($"The SyncFrequencyInMin '{value}' is not a valid number. The number '{DeltaSyncFrequencyInMin}' is used");
                            }
                            break;
                        case BigCommerceSettingsEnum.FullSyncFrequencyInMin:
                            // This has no initialiser, so without a valid setting it stays 0.
                            if (int.TryParse(value, out int fullMins))
                            {
                                FullSyncFrequencyInMin = fullMins;
                            }
                            else
                            {
                                logger.LogWarning($"The FullSyncFrequencyInMin '{value}' is not a valid number. The number '{FullSyncFrequencyInMin}' is used");
                            }
                            break;
                        case BigCommerceSettingsEnum.BigCommerceCategoryKeyType:
                            if (Enum.TryParse(value, true, out CategoryKeyTypeEnum categoryKey))
                            {
                                // Stored in the nullable field so that the getter can tell
                                // "explicitly set" apart from "derive from mappings".
                                categoryKeyType = categoryKey;
                            }
                            else
                            {
                                logger.LogWarning($"The CategoryKeyType '{value}' is not valid. The default key CategoryName is used");
                            }
                            break;
                        case BigCommerceSettingsEnum.BigCommerceProductKeyType:
                            if (Enum.TryParse(value, true, out ProductKeyTypeEnum productKey))
                            {
                                productKeyType = productKey;
                            }
                            else
                            {
                                logger.LogWarning($"The ProductKeyType '{value}' is not valid. The default key ProductSku or ProductId is used");
                            }
                            break;
                        case BigCommerceSettingsEnum.BigCommerceDefaultProductChannels:
                            // Entries are trimmed but empty entries are kept, so "a,,b" gives
                            // three items. Without this setting the list stays null.
                            DefaultProductChannels = value.Split(',',StringSplitOptions.TrimEntries).ToList();
                            break;
                        case BigCommerceSettingsEnum.BigCommerceCaptionTemplate:
                            BigCommerceCaptionTemplate = value;
                            break;
                        case BigCommerceSettingsEnum.BigCommerceValueTemplate:
                            BigCommerceValueTemplate = value;
                            break;
                    }

                }

            }


            // This check runs after all settings are read, so a multi-language channel fails only
            // after parsing. At most one language is allowed because a single Culture drives all
            // text.
            if (settings.XPathSelectElements("/Response/Result/Channel/Languages/Language").Count() > 1)
                throw new Exception($"The BigCommerce Connector only allow one language in the settings");


            // Only the first ECommerceCultureId is read. The check above guarantees there is at
            // most one.
            string? cultureId = settings.XPathSelectElements("/Response/Result/Channel/Languages/Language/ECommerceCultureId").FirstOrDefault()?.Value;

            // A non-empty but unknown culture name makes the CultureInfo constructor throw
            // CultureNotFoundException. An absent or empty value falls back to en-US.
            if (!string.IsNullOrEmpty(cultureId))
                Culture = new System.Globalization.CultureInfo(cultureId);
            else
                Culture = new System.Globalization.CultureInfo("en-US");

            // Comparing with true turns a null result from the null-conditional chain into false.
            this.HasCategoryMapping = settings.XPathSelectElements("/Response/Result/Channel/Category/Mappings")?.Elements()?.Any() == true;
            // Matches are case-insensitive against the "To" element of each category mapping.
            this.HasCategorySyncCollection = settings.XPathSelectElements("/Response/Result/Channel/Category/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.SyncCollection}", StringComparison.InvariantCultureIgnoreCase)) == true;

            this.UpdateCategorySyncValues = settings.XPathSelectElements("/Response/Result/Channel/Category/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.SyncID}", StringComparison.InvariantCultureIgnoreCase)) == true;
            this.UpdateCategorySyncMsg = settings.XPathSelectElements("/Response/Result/Channel/Category/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.SyncMsg}", StringComparison.InvariantCultureIgnoreCase)) == true;

            // syncid and syncdate are kept as locals because the product key default needs both,
            // and syncdate is also passed to the variant check below.
            bool syncid = settings.XPathSelectElements("/Response/Result/Channel/Product/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.SyncID}", StringComparison.InvariantCultureIgnoreCase)) == true;
            bool syncdate = settings.XPathSelectElements("/Response/Result/Channel/Product/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.SyncDate}", StringComparison.InvariantCultureIgnoreCase)) == true;
            // Both SyncID and SyncDate must be mapped. Either one alone leaves this false, and
            // ProductKeyType then defaults to Sku.
            UpdateProductSyncValues = syncid && syncdate;
            this.UpdateProductSyncMsg = settings.XPathSelectElements("/Response/Result/Channel/Product/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.SyncMsg}", StringComparison.InvariantCultureIgnoreCase)) == true;

            // This must run after Culture is set, because the mappings are parsed with that
            // culture. It replaces the empty list from the initialiser.
            this.Mappings = EcMapping.Parse(settings, logger, Culture);
            validateVariantSyncDateMapping(settings, logger, syncdate);
        }

        /// <summary>
        /// This only logs and never throws. It warns when product mappings write a VariantDimension
        /// and a SyncDate but the variant mappings have no SyncDate.
        /// </summary>
        private static void validateVariantSyncDateMapping(XDocument settings, ILogger<RenraroApiClient> logger, bool updateProductSyncDate)
        {
            bool hasDimensionMapping = settings.XPathSelectElements("/Response/Result/Channel/Product/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.VariantDimension}", StringComparison.InvariantCultureIgnoreCase)) == true;
            bool hasSyncDate = settings.XPathSelectElements("/Response/Result/Channel/Variant/Mappings")?.Elements()?.Elements("To")?.Any(e => e.Value.Equals($"{MappingName.SyncDate}", StringComparison.InvariantCultureIgnoreCase)) == true;
            // All three conditions are needed. With no dimension mapping or no product SyncDate
            // there is nothing to keep in step on the variants.
            if (hasDimensionMapping && updateProductSyncDate && !hasSyncDate)
            {
                logger.LogWarning("The Variant Dimension is mapped and SyncDate is only mapped in Product Mapping. Add the SyncDate in Variant Mapping as well.");
            }
        }
    }
}
