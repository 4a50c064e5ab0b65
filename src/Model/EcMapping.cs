using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.Utils;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Renraro.ShopifyConnector.Model
{
    /// <summary>
    /// Ecommerce mapping
    /// </summary>
    public class EcMapping
    {
        /// <summary>
        /// Ecommerce mapping root path.
        /// </summary>
        public const string RootPathForMapping = @"/Response/Result/Channel/Product/Mappings/Mapping";

        /// <summary>
        /// Mapping id.
        /// </summary>
        public int? Id { get; }

        /// <summary>
        /// Mapping to.
        /// </summary>
        public string EcName { get; }

        /// <summary>
        /// Mapping type.
        /// </summary>
        public string OutputKind { get; }

        /// <summary>
        /// Mapping expression type.
        /// </summary>
        public string ExpressionType { get; }

        /// <summary>
        /// Mapping type.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Mapping feature name.
        /// </summary>
        public string FeatureName { get; } = "";

        /// <summary>
        /// Mapping caption.
        /// </summary>
        public string Caption { get; } = "";

        /// <summary>
        /// Mapping caption alternative.
        /// </summary>
        public string CaptionAlternative { get; } = "";

        /// <summary>
        /// Mapping unit.
        /// </summary>
        public string Unit { get; } = "";

        /// <summary>
        /// Mapping abbreviation.
        /// </summary>
        public string Abbreviation { get; } = "";

        /// <summary>
        /// Mapping help text.
        /// </summary>
        public string HelpText { get; } = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="EcMapping"/> class.
        /// </summary>
        /// <param name="mapping">An EC mapping element.</param>
        /// <param name="logger">Logging instance.</param>
        /// <param name="culture">The culture to get strings for.</param>
        public EcMapping(XElement mapping, ILogger<RenraroApiClient> logger, CultureInfo culture)
        {
            // Missing elements become empty strings rather than null, so callers can compare names
            // without null checks.
            EcName = mapping.Element("To")?.Value ?? "";
            OutputKind = mapping.Element("OutputKind")?.Value ?? "";
            ExpressionType = mapping.Element("ExpressionType")?.Value ?? "";
            Type = mapping.Element("Type")?.Value ?? "";
            // Without a Feature element the id stays null and the feature name, every caption,
            // unit, abbreviation and help text stays empty.
            XElement? feature = mapping.Element("Feature");
            if (feature is not null)
            {
                XElement? idElement = feature.Element("Id");
                if (idElement is not null)
                {
                    // Id stays null when the feature has no Id element.
                    Id = EcApiParser.ToInt(idElement);
                }
                FeatureName = feature.Element("Name")?.Value ?? "";
                // The culture's name is put into the XPath filter, so only entries whose culture
                // attribute matches it exactly are picked; an invariant culture yields an empty
                // name and no match is expected.
                Caption = feature.XPathSelectElement($"Captions/Caption[@culture='{culture}']")?.Value ?? "";
                Unit = feature.XPathSelectElement($"Units/Unit[@culture='{culture}']")?.Value ?? "";
                CaptionAlternative = feature.XPathSelectElement($"CaptionAlternatives/CaptionAlternative[@culture='{culture}']")?.Value ?? "";
                Abbreviation = feature.XPathSelectElement($"Abbreviations/Abbreviation[@culture='{culture}']")?.Value ?? "";
                HelpText = feature.XPathSelectElement($"HelpTexts/HelpText[@culture='{culture}']")?.Value ?? "";
            }
        }

        /// <summary>
        /// Parse the EC mappings XML presentation to a list of EcMapping objects.
        /// </summary>
        /// <param name="mappings">EC mappings document.</param>
        /// <param name="logger">Logging instance.</param>
        /// <param name="culture">The culture to get strings for.</param>
        /// <returns>List of EC mapping.</returns>
        public static List<EcMapping> Parse(XDocument mappings, ILogger<RenraroApiClient> logger, CultureInfo culture)
        {
            List<EcMapping> ecMappings = new();
            // Only Mapping elements under this exact path are read; a document with another layout
            // yields an empty list.
            var mappingElements = mappings.XPathSelectElements(RootPathForMapping);
            foreach (XElement mapping in mappingElements)
            {
                // The logger is passed on although the constructor does not use it.
                ecMappings.Add(new EcMapping(mapping, logger, culture));
            }
            return ecMappings;
        }
    }
}
