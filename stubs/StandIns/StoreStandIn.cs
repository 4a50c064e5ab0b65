// Stand-in for the store's REST API v3 (BigCommerce catalog, channels and channel assignments),
// which can't be reached here. It keeps everything in memory as JSON objects and answers like the store.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns;

public static class StoreStandIn
{
    static readonly string[] SubKinds = { "variants", "images", "videos", "custom_fields" };

    /// <summary>Maps the store API under /stores/{storeHash}/v3. The channels come from the
    /// optional JSON file (an array of channel objects) or from a small default seed.</summary>
    public static void MapStore(this WebApplication app, string? storeChannelsFile = null)
    {
        var store = new Store(storeChannelsFile);
        var v3 = app.MapGroup("/stores/{storeHash}/v3");

        void On(string method, string pattern, Func<Request, JObject?> handler) =>
            v3.MapMethods(pattern, new[] { method }, async (HttpContext ctx) =>
            {
                var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                var request = new Request(ctx.Request, text.Trim().Length > 0 ? Parse(text) : null);
                string? json;
                lock (store)
                {
                    try
                    {
                        json = handler(request)?.ToString(Formatting.None);
                    }
                    catch (NotFoundException e)
                    {
                        json = new JObject { ["status"] = 404, ["title"] = e.Message }.ToString(Formatting.None);
                        return Results.Content(json, "application/json", null, 404);
                    }
                }
                return json == null ? Results.NoContent() : Results.Content(json, "application/json");
            });

        const string products = "catalog/products";
        const string product = "catalog/products/{productId:int}";

        // Categories and products are filtered here only by name, sku:in and id:in; any other
        // filter the BigCommerce API accepts, such as date_modified:min on products, is ignored.
        On("GET", "catalog/categories", r => store.Page(store.Filter(store.Items("categories").Values, r), r, true));
        On("POST", "catalog/categories", r =>
        {
            var category = store.Add("categories", null, r.Obj);
            Default(category, "parent_id", 0);
            Default(category, "is_visible", true);
            return Data(category);
        });
        On("PUT", "catalog/categories/{id:int}", r =>
        {
            var category = store.Get("categories", r.Id("id"));
            Merge(category, r.Obj);
            return Data(category);
        });
        On("DELETE", "catalog/categories", r =>
        {
            foreach (var id in r.Ids("id:in")) store.Items("categories").Remove(id);
            return null;
        });

        On("GET", products, r => store.Page(store.Filter(store.Items("products").Values, r), r, true));
        On("POST", products, r => Data(store.SaveProduct(null, r.Obj)));
        On("PUT", product, r => Data(store.SaveProduct(r.Id("productId"), r.Obj)));
        On("PUT", products, r => Data(new JArray(r.Arr.OfType<JObject>()
            .Select(p => store.SaveProduct((int?)p["id"] ?? 0, p)).ToList())));
        On("DELETE", products, r =>
        {
            foreach (var id in r.Ids("id:in")) store.DeleteProduct(id);
            return null;
        });

        foreach (var (path, kind) in new[] { ("images", "images"), ("videos", "videos"),
                     ("custom-fields", "custom_fields"), ("variants", "variants"), ("options", "options") })
        {
            On("GET", $"{product}/{path}", r => store.Page(store.Of(kind, store.ProductId(r)), r, false));
            On("DELETE", $"{product}/{path}/{{id:int}}", r =>
            {
                store.Get(kind, r.Id("id"), store.ProductId(r));
                store.Items(kind).Remove(r.Id("id"));
                return null;
            });
            // Only variants and options get POST and PUT routes here. Images, videos and custom
            // fields can be created only inside a product body, while BigCommerce also accepts
            // POST on their own product sub-endpoints.
            if (kind is not ("variants" or "options"))
                continue;
            On("POST", $"{product}/{path}", r =>
            {
                var productId = store.ProductId(r);
                r.Obj.Remove("id");
                if (kind == "options")
                    Default(r.Obj, "type", "radio_buttons");
                return Data(store.SaveSubItem(kind, productId, r.Obj));
            });
            On("PUT", $"{product}/{path}/{{id:int}}", r =>
            {
                var productId = store.ProductId(r);
                r.Obj["id"] = r.Id("id");
                return Data(store.SaveSubItem(kind, productId, r.Obj));
            });
        }
        On("DELETE", $"{product}/options/{{optionId:int}}/values/{{id:int}}", r =>
        {
            var option = store.Get("options", r.Id("optionId"), store.ProductId(r));
            var value = (option["option_values"] as JArray)?.FirstOrDefault(v => (int?)v["id"] == r.Id("id"))
                        ?? throw new NotFoundException($"No option value with id {r.Id("id")} was found.");
            value.Remove();
            return null;
        });

        On("GET", "channels", r => store.Page(store.Channels, r, false));
        On("GET", $"{products}/channel-assignments", r =>
        {
            var productIds = r.Ids("product_id:in");
            var channelIds = r.Ids("channel_id:in");
            return store.Page(store.Assignments
                .Where(a => (productIds.Count == 0 || productIds.Contains(a.Product)) &&
                            (channelIds.Count == 0 || channelIds.Contains(a.Channel)))
                .Select(a => new JObject { ["product_id"] = a.Product, ["channel_id"] = a.Channel }), r, false);
        });
        On("PUT", $"{products}/channel-assignments", r =>
        {
            foreach (var a in r.Arr.OfType<JObject>())
            {
                var pair = ((int?)a["product_id"] ?? 0, (int?)a["channel_id"] ?? 0);
                if (!store.Assignments.Contains(pair)) store.Assignments.Add(pair);
            }
            return null;
        });
        On("DELETE", $"{products}/channel-assignments", r =>
        {
            var productIds = r.Ids("product_id:in");
            var channelIds = r.Ids("channel_id:in");
            store.Assignments.RemoveAll(a => productIds.Contains(a.Product) && channelIds.Contains(a.Channel));
            return null;
        });
    }

    static JToken Parse(string text)
    {
        using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
        return JToken.ReadFrom(reader);
    }

    static void Default(JObject item, string key, JToken value)
    {
        if (item[key] is null or { Type: JTokenType.Null }) item[key] = value;
    }

    static JObject Data(JToken data) => new() { ["data"] = data.DeepClone(), ["meta"] = new JObject() };

    /// <summary>Copies the sent fields onto the item, except ids, dates and the skipped ones.</summary>
    static void Merge(JObject target, JObject source, params string[] skip)
    {
        foreach (var property in source.Properties())
            if (property.Name is not ("id" or "product_id" or "date_created" or "date_modified") &&
                !skip.Contains(property.Name))
                target[property.Name] = property.Value.DeepClone();
    }

    sealed class NotFoundException(string title) : Exception(title);

    sealed class Request(HttpRequest http, JToken? body)
    {
        public JObject Obj { get; } = body as JObject ?? new JObject();
        public JArray Arr { get; } = body as JArray ?? new JArray();

        public int Id(string key) => int.Parse((string)http.RouteValues[key]!);

        // Keys may arrive with a literal or %3A-encoded colon; both decode to the same key.
        public string? Query(string key) =>
            http.Query.TryGetValue(key, out var values) ? string.Join(",", values.ToArray()) : null;

        public List<string> List(string key) =>
            Query(key)?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() ?? new();

        public List<int> Ids(string key) =>
            List(key).Select(s => int.TryParse(s, out var id) ? id : (int?)null).OfType<int>().ToList();
    }

    sealed class Store
    {
        readonly Dictionary<string, SortedDictionary<int, JObject>> _items = new();
        readonly Dictionary<string, int> _lastIds = new();
        public readonly List<JObject> Channels;
        public readonly List<(int Product, int Channel)> Assignments = new();

        public Store(string? channelsFile)
        {
            var channels = channelsFile != null
                ? JArray.Parse(File.ReadAllText(channelsFile))
                : JArray.Parse("""[{"id":1,"name":"Default Storefront"},{"id":2,"name":"Outlet"}]""");
            Channels = channels.OfType<JObject>().ToList();
        }

        public SortedDictionary<int, JObject> Items(string kind) =>
            _items.TryGetValue(kind, out var items) ? items : _items[kind] = new();

        public IEnumerable<JObject> Of(string kind, int productId) =>
            Items(kind).Values.Where(o => (int?)o["product_id"] == productId);

        public JObject Get(string kind, int id, int? productId = null) =>
            Items(kind).TryGetValue(id, out var item) && (productId == null || (int?)item["product_id"] == productId)
                ? item
                : throw new NotFoundException($"No {kind.Replace('_', ' ')} item with id {id} was found.");

        public int ProductId(Request r) => (int)Get("products", r.Id("productId"))["id"]!;

        /// <summary>Creates an item with the next id of its kind.</summary>
        public JObject Add(string kind, int? productId, JObject fields)
        {
            var id = NextId(kind);
            var item = new JObject { ["id"] = id };
            if (productId != null) item["product_id"] = productId;
            Merge(item, fields);
            return Items(kind)[id] = item;
        }

        int NextId(string kind) => _lastIds[kind] = _lastIds.GetValueOrDefault(kind) + 1;

        /// <summary>Creates (id null) or updates a product with the sub-items sent in it.</summary>
        public JObject SaveProduct(int? id, JObject sent)
        {
            var product = id == null ? Add("products", null, new JObject()) : Get("products", id.Value);
            Merge(product, sent, [..SubKinds, "options"]);
            var now = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'", CultureInfo.InvariantCulture);
            if (id == null)
            {
                Default(product, "is_visible", true);
                product["date_created"] = now;
            }
            product["date_modified"] = now;

            var productId = (int)product["id"]!;
            foreach (var kind in SubKinds)
                if (sent[kind] is JArray items)
                    foreach (var item in items.OfType<JObject>())
                        SaveSubItem(kind, productId, item);

            var answer = (JObject)product.DeepClone();
            foreach (var kind in SubKinds.Append("options"))
                answer[kind] = new JArray(Of(kind, productId).Select(o => o.DeepClone()));
            return answer;
        }

        public void DeleteProduct(int id)
        {
            if (!Items("products").Remove(id))
                return;
            foreach (var kind in SubKinds.Append("options"))
                foreach (var item in Of(kind, id).ToList())
                    Items(kind).Remove((int)item["id"]!);
            Assignments.RemoveAll(a => a.Product == id);
        }

        /// <summary>Updates the product's item with the sent id, or creates one when there is no id.
        /// Option values are saved into an option, or resolved to option ids for a variant.</summary>
        public JObject SaveSubItem(string kind, int productId, JObject sent)
        {
            var item = (int?)sent["id"] is int id ? Get(kind, id, productId) : Add(kind, productId, new JObject());
            Merge(item, sent, "option_values");
            if (sent["option_values"] is not JArray values)
                return item;

            if (kind == "options")
            {
                foreach (var value in values.OfType<JObject>())
                    SaveOptionValue(item, value);
            }
            else
            {
                item["option_values"] = new JArray(values.OfType<JObject>().Select(v =>
                {
                    var option = OptionFor(productId, (int?)v["option_id"], (string?)v["option_display_name"]);
                    var value = SaveOptionValue(option, new JObject { ["id"] = v["id"], ["label"] = v["label"] });
                    return new JObject
                    {
                        ["id"] = value["id"], ["option_id"] = option["id"],
                        ["option_display_name"] = option["display_name"], ["label"] = value["label"]
                    };
                }).ToList());
            }
            return item;
        }

        /// <summary>The product's option with this id, else with this display name, else a new one.</summary>
        JObject OptionFor(int productId, int? optionId, string? displayName) =>
            Of("options", productId).FirstOrDefault(o => optionId != null && (int?)o["id"] == optionId)
            ?? Of("options", productId).FirstOrDefault(o =>
                string.Equals((string?)o["display_name"], displayName, StringComparison.OrdinalIgnoreCase))
            ?? Add("options", productId, new JObject
            {
                ["display_name"] = displayName, ["type"] = "radio_buttons",
                ["sort_order"] = Of("options", productId).Count(), ["option_values"] = new JArray()
            });

        /// <summary>Updates the option's value with the sent id, else with the sent label, else adds one.</summary>
        JObject SaveOptionValue(JObject option, JObject sent)
        {
            if (option["option_values"] is not JArray values)
                option["option_values"] = values = new JArray();
            var id = (int?)sent["id"];
            var label = (string?)sent["label"];
            var value = values.OfType<JObject>().FirstOrDefault(v => id != null && (int?)v["id"] == id)
                        ?? values.OfType<JObject>().FirstOrDefault(v => (string?)v["label"] == label);
            if (value == null)
            {
                value = new JObject
                {
                    ["id"] = NextId("option_values"), ["label"] = label, ["sort_order"] = values.Count, ["is_default"] = false
                };
                values.Add(value);
            }
            Merge(value, sent);
            return value;
        }

        /// <summary>Categories or products filtered by name, sku:in and id:in.</summary>
        public IEnumerable<JObject> Filter(IEnumerable<JObject> items, Request r)
        {
            if (r.Query("name") is { } name)
                items = items.Where(o => string.Equals((string?)o["name"], name, StringComparison.OrdinalIgnoreCase));
            if (r.List("sku:in") is { Count: > 0 } skus)
                items = items.Where(o => skus.Contains((string?)o["sku"] ?? "", StringComparer.OrdinalIgnoreCase));
            if (r.Ids("id:in") is { Count: > 0 } ids)
                items = items.Where(o => ids.Contains((int?)o["id"] ?? 0));
            return items;
        }

        /// <summary>One page of the items (default limit 50 when paged, else all), honouring
        /// include_fields, with the store's pagination meta.</summary>
        public JObject Page(IEnumerable<JObject> items, Request r, bool paged)
        {
            var all = items.ToList();
            var limit = int.TryParse(r.Query("limit"), out var l) && l > 0 ? l : paged ? 50 : Math.Max(all.Count, 50);
            var page = int.TryParse(r.Query("page"), out var p) && p > 0 ? p : 1;
            var fields = r.List("include_fields");
            var data = all.Skip((page - 1) * limit).Take(limit).Select(o => fields.Count == 0
                ? o.DeepClone()
                : new JObject(o.Properties().Where(x => x.Name == "id" || fields.Contains(x.Name))
                    .Select(x => new JProperty(x.Name, x.Value.DeepClone())))).ToList();
            return new JObject
            {
                ["data"] = new JArray(data),
                ["meta"] = new JObject
                {
                    ["pagination"] = new JObject
                    {
                        ["total"] = all.Count, ["count"] = data.Count, ["per_page"] = limit,
                        ["current_page"] = page, ["total_pages"] = (all.Count + limit - 1) / limit
                    }
                }
            };
        }
    }
}
