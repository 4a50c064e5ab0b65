using System.Xml.Linq;
using IO.Swagger.Model;
using Renraro.ShopifyConnector.Utils;

namespace Renraro.ShopifyConnector.Model
{
    /// <summary>
    /// A product field that the store has no property for; it travels as a custom field, named and
    /// formatted through its mapping and the caption and value templates of the settings.
    /// </summary>
    public class EcCustomField
    {
        public int? Id { get; }
        public string Name { get; }
        public string Value { get; }

        public EcCustomField(int? id, string name, XElement field, IEcSettings settings)
        {
            Id = id;
            var mapping = settings.Mappings.FirstOrDefault(m => m.EcName.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (mapping is null)
            {
                Name = name;
                Value = EcApiParser.ToString(field);
                return;
            }

            Name = !string.IsNullOrEmpty(settings.BigCommerceCaptionTemplate)
                ? fillTemplate(settings.BigCommerceCaptionTemplate, mapping)
                : !string.IsNullOrEmpty(mapping.Caption) ? mapping.Caption : name;
            Value = !string.IsNullOrEmpty(settings.BigCommerceValueTemplate)
                ? fillTemplate(settings.BigCommerceValueTemplate, mapping).Replace("{Value}", EcApiParser.ToString(field))
                : field.ToFormattedString(settings.Culture, mapping);
        }

        private static string fillTemplate(string template, EcMapping mapping) => template
            .Replace("{Caption}", mapping.Caption)
            .Replace("{CaptionAlternative}", mapping.CaptionAlternative)
            .Replace("{Unit}", mapping.Unit)
            .Replace("{Abbreviation}", mapping.Abbreviation)
            .Replace("{HelpText}", mapping.HelpText);

        /// <summary>
        /// Each custom field takes the id of the store field with exactly the same name, so it is
        /// updated in place; the others are created.
        /// </summary>
        public static List<ProductCustomFieldPut> ToBcModel(List<EcCustomField>? customFields, InlineResponse2003? bcCustomFields = null)
        {
            return customFields?.Select(customField => new ProductCustomFieldPut(
                bcCustomFields?.Data.Where(cf => cf.Name.Equals(customField.Name)).Select(cf => cf.Id).FirstOrDefault() ?? customField.Id,
                customField.Name,
                customField.Value)).ToList() ?? new List<ProductCustomFieldPut>();
        }

        /// <summary>
        /// Store fields whose name no custom field has; null when either side is null, so nothing is
        /// deleted then.
        /// </summary>
        public static List<CustomField1>? GetToBeDelete(List<EcCustomField>? customFields, InlineResponse2003? bcCustomFields)
        {
            if (customFields is null || bcCustomFields is null)
                return null;
            return bcCustomFields.Data.Where(bc => !customFields.Any(ec => ec.Name.Equals(bc.Name))).ToList();
        }
    }
}
