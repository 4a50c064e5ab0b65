// Stand-in for Renraro's GetData SOAP service (SOAP 1.1, POST /GetData.asmx), which can't be had here.
// Every answer is computed from a channel data file (see sample-channel.xml) held in memory;
// updates change the in-memory copy only.
using System.Globalization;
using System.Xml.Linq;

namespace StandIns;

public static class RenraroStandIn
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Ns = "http://renraro.com/";
    private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

    // Maps POST /GetData.asmx (SOAP 1.1) answering from the channel data file (XML).
    public static void MapRenraro(this WebApplication app, string channelDataFile)
    {
        var data = XDocument.Load(channelDataFile).Root!;
        var gate = new object();

        app.MapPost("/GetData.asmx", async (HttpContext context) =>
        {
            var envelope = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
            var operation = envelope.Descendants().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault()?.Name.LocalName
                ?? context.Request.Headers["SOAPAction"].ToString().Trim('"').Split('/').Last();

            XElement body;
            if (operation == "GetVersion")
                body = new XElement(Ns + "GetVersionResponse", new XElement(Ns + "GetVersionResult", (string?)data.Attribute("version") ?? ""));
            else if (operation == "ExecuteQuery")
            {
                var query = envelope.Descendants().FirstOrDefault(e => e.Name.LocalName == "query")?.Value ?? "";
                XElement answer;
                lock (gate)
                    answer = Execute(data, query);
                body = new XElement(Ns + "ExecuteQueryResponse", new XElement(Ns + "ExecuteQueryResult", answer.ToString(SaveOptions.DisableFormatting)));
            }
            else
            {
                context.Response.StatusCode = 500;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", $"Unknown operation '{operation}'"));
            }

            var answerEnvelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + answerEnvelope.ToString(SaveOptions.DisableFormatting));
        });
    }

    // Answers one Execute query with a Response document.
    private static XElement Execute(XElement data, string query)
    {
        try
        {
            var execute = XElement.Parse(query);
            var method = (string?)execute.Attribute("method") ?? "";
            var parameters = execute.Elements("Parameter").ToList();
            XElement? Parameter(string id) => parameters.FirstOrDefault(p => (string?)p.Attribute("id") == id);

            // The licence question: this stand-in never licenses a channel, so no Channels node.
            if (method == "GetChannels")
                return new XElement("Response", new XElement("Result"));

            var channelId = (string?)Parameter("Channel")?.Attribute("value") ?? "";
            var channel = data.Elements("Channel").FirstOrDefault(c => (string?)c.Attribute("id") == channelId);
            if (channel is null)
                return Error($"Unknown channel '{channelId}'");

            var result = new XElement("Channel", new XAttribute("id", channelId));
            switch (method)
            {
                case "GetConfiguration":
                    result.Add(channel.Elements().Where(e => e.Name.LocalName is "Settings" or "Languages" or "Category" or "Product" or "Variant"));
                    break;
                case "GetCategories":
                    result.Add(new XElement("Categories", channel.Elements("Categories").Elements("Category")));
                    break;
                case "GetProducts":
                    // Window [ModifiedFrom, ModifiedTo): from inclusive, to exclusive, so back-to-back windows neither overlap nor leave gaps.
                    var from = ParseDate(Parameter("ModifiedFrom")) ?? DateTime.MinValue;
                    var to = ParseDate(Parameter("ModifiedTo")) ?? DateTime.MaxValue;
                    result.Add(new XElement("Products", channel.Elements("Products").Elements("Product")
                        .Where(p => ParseDate(p.Attribute("modified")) is not { } modified || (modified >= from && modified < to))));
                    break;
                case "UpdateProducts":
                case "UpdateCategories":
                    var keys = Parameter("Keys");
                    var ids = new[] { (string?)keys?.Attribute("value") }.OfType<string>()
                        .Concat(keys?.Elements("Value").Select(v => v.Value.Trim()) ?? []).ToList();
                    var items = channel.Elements("Categories").Elements("Category")
                        .Concat(channel.Elements("Products").Elements("Product"))
                        .Concat(channel.Elements("Products").Elements("Product").Elements("Variants").Elements("Variant")).ToList();
                    var targets = ids.Select(id => (id, item: items.FirstOrDefault(i => (string?)i.Attribute("id") == id))).ToList();
                    var missing = targets.Where(t => t.item is null).Select(t => t.id).ToList();
                    if (missing.Count > 0)
                        return Error($"Unknown RenraroId {string.Join(", ", missing)} in channel '{channelId}'");
                    foreach (var (_, item) in targets)
                        foreach (var value in Parameter("Update")?.Elements("Value") ?? Enumerable.Empty<XElement>())
                            SetField(item!, (string?)value.Attribute("fieldname") ?? "", value.Value);
                    result.Add(new XElement("Updated", targets.Count));
                    break;
                case "Validate":
                    result.Add(Validate(channel));
                    break;
                default:
                    return Error($"Unknown method '{method}'");
            }
            return new XElement("Response", new XElement("Result", result));
        }
        catch (Exception e)
        {
            return Error(e.Message);
        }
    }

    private static XElement Error(string message) => new("Response", new XElement("Error", new XElement("Message", message)));

    private static DateTime? ParseDate(XAttribute? attribute) =>
        attribute is null ? null : DateTime.ParseExact(attribute.Value, DateFormat, CultureInfo.InvariantCulture);

    private static DateTime? ParseDate(XElement? parameter) => ParseDate(parameter?.Attribute("value"));

    // Sets Fields/Field[@name] (name matched ignoring case) to the text, adding the field when missing.
    private static void SetField(XElement item, string name, string text)
    {
        var fields = item.Element("Fields");
        if (fields is null)
            item.AddFirst(fields = new XElement("Fields"));
        var field = fields.Elements("Field").FirstOrDefault(f => string.Equals((string?)f.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        if (field is null)
            fields.Add(new XElement("Field", new XAttribute("name", name), text));
        else
            field.ReplaceNodes(text);
    }

    // Checks the channel's data: mappings need a To, products and variants a name/sku, related categories must exist.
    private static IEnumerable<XElement> Validate(XElement channel)
    {
        XElement Message(string type, string text) => new("Message", new XAttribute("MessageType", type), text);
        string? Field(XElement item, string name) => item.Elements("Fields").Elements("Field").FirstOrDefault(f => (string?)f.Attribute("name") == name)?.Value;

        foreach (var kind in new[] { "Category", "Product", "Variant" })
            foreach (var mapping in channel.Elements(kind).Elements("Mappings").Elements("Mapping").Where(m => string.IsNullOrWhiteSpace((string?)m.Element("To"))))
                yield return Message("Warning", $"A {kind} mapping (feature '{mapping.Element("Feature")?.Element("Name")?.Value}') has no To field");

        var categoryIds = channel.Elements("Categories").Elements("Category").Select(c => (string?)c.Attribute("id")).ToHashSet();
        foreach (var product in channel.Elements("Products").Elements("Product"))
        {
            var id = (string?)product.Attribute("id");
            foreach (var name in new[] { "name", "sku" }.Where(n => string.IsNullOrWhiteSpace(Field(product, n))))
                yield return Message("Error", $"Product {id} has no {name}");
            foreach (var variant in product.Elements("Variants").Elements("Variant").Where(v => string.IsNullOrWhiteSpace(Field(v, "sku"))))
                yield return Message("Error", $"Variant {(string?)variant.Attribute("id")} of product {id} has no sku");
            foreach (var category in product.Elements("RelatedCategories").Elements("RelatedCategory").Elements("Id").Where(c => !categoryIds.Contains(c.Value)))
                yield return Message("Warning", $"Product {id} refers to unknown category {category.Value}");
        }
    }
}
