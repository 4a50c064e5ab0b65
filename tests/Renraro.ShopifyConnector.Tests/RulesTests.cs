/*
 * Checks how the connector reads channel settings, parses product XML and pairs source items with
 * store records, all from small XML strings built in place. Set, Lang and Map fragments go into
 * Settings, which wraps them through Doc into a Response/Result/Channel envelope and builds
 * EcSettings. Product then parses one product with id 10 against three fixed store channels. X
 * gives a bare Field element for the extension readers. The pairing tests call the static
 * ToBcModel and GetToBeDelete methods with hand-made store responses.
 */
using System.Globalization;
using System.Xml.Linq;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Renraro.ShopifyConnector.Backend;
using Renraro.ShopifyConnector.Model;
using Renraro.ShopifyConnector.Utils;
using OptionType = IO.Swagger.Model.ProductOptionBase.TypeEnum;

namespace Renraro.ShopifyConnector.Tests;

public class RulesTests
{
    private static readonly ILogger<RenraroApiClient> Log = NullLogger<RenraroApiClient>.Instance;

    private static readonly List<ChannelWithoutCurrencies> StoreChannels = new()
    {
        new() { Id = 1, Name = "Default Storefront" }, new() { Id = 2, Name = "Outlet" }, new() { Id = 3, Name = "B2B" }
    };

    /// <summary>
    /// Fragments are interpolated without escaping, so each one must already be well-formed XML or
    /// Parse throws.
    /// </summary>
    private static XDocument Doc(string channel) =>
        XDocument.Parse($"<Response><Result><Channel id=\"Webshop\">{channel}</Channel></Result></Response>");

    private static string Lang(string c) => $"<Language><ECommerceCultureId>{c}</ECommerceCultureId></Language>";
    private static string Dim(string feature, string caption = "") =>
        $"<VariantDimension><FeatureName>{feature}</FeatureName><Captions><Caption culture=\"de-DE\">{caption}</Caption></Captions></VariantDimension>";
    private static string Set(string name, string value) => $"<Setting><Name>{name}</Name><Value>{value}</Value></Setting>";

    /// <summary>
    /// Without a feature, the mapping holds only its To target, which is all the key-type defaults
    /// use. With a feature, a Feature with Id 1 carries the name, one caption and one unit, both
    /// under the given culture.
    /// </summary>
    private static string Map(string to, string? feature = null, string? caption = null, string? unit = null, string culture = "de-DE") =>
        $"<Mapping><To>{to}</To>" + (feature == null ? "" :
            $"<Feature><Id>1</Id><Name>{feature}</Name><Captions><Caption culture=\"{culture}\">{caption}</Caption></Captions>" +
            $"<Units><Unit culture=\"{culture}\">{unit}</Unit></Units></Feature>") + "</Mapping>";

    /// <summary>
    /// A null cultures argument gives one de-DE language, while an empty string leaves no Language
    /// element at all.
    /// </summary>
    private static EcSettings Settings(string settings = "", string productMappings = "", string categoryMappings = "",
        string? cultures = null, ILogger<RenraroApiClient>? log = null) =>
        new(Doc($"<Settings>{settings}</Settings><Languages>{cultures ?? Lang("de-DE")}</Languages>" +
                $"<Category><Mappings>{categoryMappings}</Mappings></Category><Product><Mappings>{productMappings}</Mappings></Product>"),
            log ?? Log);

    private static EcProduct Product(string inner, EcSettings settings) =>
        EcProduct.Parse(Doc($"<Products><Product id=\"10\">{inner}</Product></Products>"), StoreChannels,
            new List<EcCategory>(), settings, Log).Single();

    private static string Fields(params string[] fields) => $"<Fields>{string.Concat(fields)}</Fields>";
    private static string F(string name, string value, string attrs = "") => $"<Field name=\"{name}\"{attrs}>{value}</Field>";
    private static XElement X(string text) => new("Field", text);


    /// <summary>
    /// Entries are trimmed and matched without case, as " update" shows, then combined with OR. An
    /// unknown entry is warned about by its quoted text and skipped. An empty value means NoSync,
    /// and the sync type that is not set stays All.
    /// </summary>
    [Theory]
    [InlineData("ProductSyncType", "Add,Bogus, update", SyncTypeEnum.Add | SyncTypeEnum.Update, "Bogus")]
    [InlineData("CategorySyncType", "Nope,Deactivate", SyncTypeEnum.Deactivate, "Nope")]
    [InlineData("CategorySyncType", "", SyncTypeEnum.NoSync, null)]
    public void SyncType_ValidEntriesOred_BadOnesWarnedAndIgnored_EmptyIsNoSync(string name, string value, SyncTypeEnum expected, string? bad)
    {
        var log = new ListLogger<RenraroApiClient>();
        var s = Settings(Set(name, value), log: log);
        var (changed, other) = name == "ProductSyncType" ? (s.ProductSyncType, s.CategorySyncType) : (s.CategorySyncType, s.ProductSyncType);
        Assert.Equal(expected, changed);
        Assert.Equal(SyncTypeEnum.All, other);
        if (bad != null)
            Assert.Contains(log.Messages, m => m.Contains($"'{bad}'"));
    }

    [Fact]
    public void Frequencies_IntegersTaken_GarbageWarnsAndKeepsCurrent()
    {
        var d = Settings();
        Assert.Equal((60, 0), (d.DeltaSyncFrequencyInMin, d.FullSyncFrequencyInMin));
        var log = new ListLogger<RenraroApiClient>();
        // Defaults are 60 and 0. The second DeltaSyncFrequencyInMin, "soon", fails to parse, so
        // the earlier 15 stays and the warning names both texts.
        var s = Settings(Set("FullSyncFrequencyInMin", "1440") + Set("DeltaSyncFrequencyInMin", "15") +
                         Set("DeltaSyncFrequencyInMin", "soon"), log: log);
        Assert.Equal((15, 1440), (s.DeltaSyncFrequencyInMin, s.FullSyncFrequencyInMin));
        Assert.Contains(log.Messages, m => m.Contains("'soon'") && m.Contains("'15'"));
    }

    /// <summary>
    /// With no setting, a SyncID mapping makes the key Id; otherwise it is Sku for products and
    /// Name for categories. The target match is case-sensitive, since "syncid" still gives Sku. An
    /// explicit setting wins in any case ("NAME"), but "bogus" keeps the mapping-based default.
    /// </summary>
    [Theory]
    [InlineData("SyncID,SyncDate", "SyncID", null, null, ProductKeyTypeEnum.Id, CategoryKeyTypeEnum.Id)]
    [InlineData("syncid", "SyncMsg", null, null, ProductKeyTypeEnum.Sku, CategoryKeyTypeEnum.Name)]
    [InlineData("SyncDate", "", "bogus", "bogus", ProductKeyTypeEnum.Sku, CategoryKeyTypeEnum.Name)]
    [InlineData("SyncID,SyncDate", "SyncID", "name", "NAME", ProductKeyTypeEnum.Name, CategoryKeyTypeEnum.Name)]
    public void KeyTypes_DefaultFromMappings_ExplicitSettingWins(string productTo, string categoryTo, string? productKey,
        string? categoryKey, ProductKeyTypeEnum expectedProduct, CategoryKeyTypeEnum expectedCategory)
    {
        string Maps(string to) => string.Concat(to.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(t => Map(t)));
        var s = Settings((productKey == null ? "" : Set("BigCommerceProductKeyType", productKey)) +
                         (categoryKey == null ? "" : Set("BigCommerceCategoryKeyType", categoryKey)),
            Maps(productTo), Maps(categoryTo));
        Assert.Equal((expectedProduct, expectedCategory), (s.ProductKeyType, s.CategoryKeyType));
    }

    [Fact]
    public void Languages_OneSetsCulture_NoneIsEnUs_MoreThanOneThrows()
    {
        Assert.Equal("de-DE", Settings().Culture.Name);
        Assert.Equal("en-US", Settings(cultures: "").Culture.Name);
        Assert.ThrowsAny<Exception>(() => Settings(cultures: Lang("de-DE") + Lang("en-US")));
    }

    [Fact]
    public void VariantOptionTypes_ReadFromPrefixedSettings()
    {
        // Only the exact-case prefix counts, so the Width setting is ignored. The suffix becomes
        // the key, and the value is read without case ("swatch" gives Swatch). "circle" names no
        // option type, so Fit is left out.
        var s = Settings(Set("BigCommerceVariantOptionsType_Color", "swatch") + Set("BigCommerceVariantOptionsType_Size", "Dropdown") +
                         Set("BigCommerceVariantOptionsType_Fit", "circle") + Set("bigcommercevariantoptionstype_Width", "Dropdown"));
        Assert.Equal(new Dictionary<string, OptionType>
        {
            ["Color"] = OptionType.Swatch, ["Size"] = OptionType.Dropdown
        }, s.VariantOptionsTypes);
    }


    [Fact]
    public void Numbers_ReadInvariant_NullOnGarbage()
    {
        // de-DE uses a comma as its decimal separator, so "1.5" giving 1.5 and "1,5" giving null
        // show that the readers parse invariantly.
        var before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5f, X("1.5").ToFloat());
            Assert.Equal(1.5m, X("1.5").ToDecimal());
            Assert.Equal(1234, X("1234").ToInt());
            Assert.Null(X("1,5").ToInt());
            Assert.Null(X("abc").ToFloat());
        }
        finally
        {
            // Restored even when an assertion fails, so later tests on this thread keep their
            // culture.
            CultureInfo.CurrentCulture = before;
        }
    }

    /// <summary>
    /// "yes" gives null, not true: only true and false are read, in any case.
    /// </summary>
    [Theory]
    [InlineData("tRUE", true)]
    [InlineData("False", false)]
    [InlineData("yes", null)]
    public void ToBool_AnyCase_ElseNull(string text, bool? expected) => Assert.Equal(expected, X(text).ToBool());

    [Fact]
    public void ToDate_IsUtc()
    {
        // Text without an offset is taken as UTC and stays at hour 10, while +02:00 is converted,
        // 10 − 2 = 8.
        var plain = X("2026-03-01T10:00:00").ToDate()!.Value;
        var offset = X("2026-03-01T10:00:00+02:00").ToDate()!.Value;
        Assert.Equal((DateTimeKind.Utc, 10), (plain.Kind, plain.Hour));
        Assert.Equal((DateTimeKind.Utc, 8), (offset.Kind, offset.Hour));
        Assert.Null(X("yesterday").ToDate());
    }

    /// <summary>
    /// Underscores are dropped and case is ignored, so "radio_buttons" gives Radiobuttons; text
    /// matching no member gives null.
    /// </summary>
    [Theory]
    [InlineData("radio_buttons", OptionType.Radiobuttons)]
    [InlineData("Product_List_With_Images", OptionType.Productlistwithimages)]
    [InlineData("circle", null)]
    public void ToEnum_IgnoresCaseAndUnderscores(string text, OptionType? expected) =>
        Assert.Equal(expected, X(text).ToEnum<OptionType>());

    /// <summary>
    /// Value children give one item each; otherwise the element's own text is the item, and an
    /// empty element joins to "".
    /// </summary>
    [Theory]
    [InlineData("<Field><Value>a</Value><Value>b</Value></Field>", "a|b")]
    [InlineData("<Field>a</Field>", "a")]
    [InlineData("<Field/>", "")]
    public void Multi_ChildrenOrTextOrNothing(string xml, string expected) =>
        Assert.Equal(expected, string.Join("|", XElement.Parse(xml).Multi(e => e.Value)));

    /// <summary>
    /// A number is read invariantly, written in the mapping's culture and followed by a space and
    /// the unit: "1.5" with de-DE and cm gives "1,5 cm". No unit adds nothing, and text that is not
    /// a number is kept as it is.
    /// </summary>
    [Theory]
    [InlineData("de-DE", "1.5", "cm", "1,5 cm")]
    [InlineData("en-US", "1.5", "", "1.5")]
    [InlineData("de-DE", "Mesh 1.5", "", "Mesh 1.5")]
    public void ToFormattedString_NumberInCulture_PlusUnit_TextKept(string culture, string text, string unit, string expected)
    {
        var c = new CultureInfo(culture);
        var mapping = new EcMapping(XElement.Parse(Map("Length", "Length", "Length", unit, culture)), Log, c);
        Assert.Equal(expected, X(text).ToFormattedString(c, mapping));
    }


    [Fact]
    public void VariantValues_FormattedWithUnitOfMappingMatchedByFeatureName_AndSharedPerDimension()
    {
        // The mapping and the option type setting both use "Länge", which is also the caption of
        // the Length dimension. The mapping's feature Length matches that dimension and brings
        // unit cm.
        var s = Settings(Set("BigCommerceVariantOptionsType_Länge", "Dropdown"), Map("Länge", "Length", "Länge", "cm"));
        string Variant(string sku, string length, string color) =>
            $"<Variant id=\"1\">{Fields(F("sku", sku))}<VariantInstances>" +
            $"<VariantInstance><DimensionName>Length</DimensionName><Field>{length}</Field></VariantInstance>" +
            $"<VariantInstance><DimensionName>Color</DimensionName><Field>{color}</Field></VariantInstance>" +
            "<VariantInstance><DimensionName>Unknown</DimensionName><Field>x</Field></VariantInstance></VariantInstances></Variant>";
        var p = Product($"<VariantDimensions>{Dim("Length", "Länge")}{Dim("Color", "Farbe")}</VariantDimensions>" +
                        $"<Variants>{Variant("A", "42.5", "1.5")}{Variant("B", "42.5", "Blau")}</Variants>", s);

        var dims = p.VariantDimensions.ToList();
        // Both variants give 42.5, kept once as "42,5 cm" because equal values share one option
        // value per dimension. Color has no mapping, so "1.5" is not formatted.
        Assert.Equal(new[] { "42,5 cm" }, dims[0].VariantOptionValues.Select(v => v.Value));
        Assert.Equal(new[] { "1.5", "Blau" }, dims[1].VariantOptionValues.Select(v => v.Value));
        Assert.Equal((OptionType.Dropdown, OptionType.Radiobuttons),
            (dims[0].VariantOptionType, dims[1].VariantOptionType));
        var variants = p.Variants.ToList();
        // The instance for the undeclared dimension Unknown is dropped, leaving two values per
        // variant.
        Assert.Equal(2, variants[0].VariantOptionValues.Count);
        // Both variants hold the same object, so anything later stored on it is seen through both.
        Assert.Same(variants[0].VariantOptionValues[0], variants[1].VariantOptionValues[0]);
        var label = EcVariantOptionValue.ToBcModel(variants[0].VariantOptionValues)[0];
        Assert.Equal(("Länge", "42,5 cm"), (label.OptionDisplayName, label.Label));
    }


    [Fact]
    public void Product_IgnoredFieldsSkipped_SyncIdAndDateRead_UnknownNamesBecomeCustomFields()
    {
        // ignore is read without case: "TRUE" hides name, so Name is empty rather than null, and
        // the hidden Grip becomes no custom field. syncid and syncdate set the store id and a UTC
        // date, and only Material remains as a custom field.
        var p = Product(Fields(F("name", "Hidden", " ignore=\"TRUE\""), F("sku", "RUN", " ignore=\"false\""), F("syncid", "77"),
            F("syncdate", "2026-03-01T10:00:00"), F("Material", "Mesh"), F("Grip", "x", " ignore=\"true\"")), Settings());
        Assert.Equal(("", "RUN", 77), (p.Name, p.Sku, p.BcProductId));
        Assert.Equal(new DateTimeOffset(2026, 3, 1, 10, 0, 0, TimeSpan.Zero), p.BcModifiedDate);
        Assert.Equal(new[] { "Material" }, p.CustomFields!.Select(c => c.Name));
    }

    /// <summary>
    /// Names from the field match without case and come out as "1,2" even though Outlet is listed
    /// first; the default setting is then unused. Without the field, the setting's comma list is
    /// trimmed and matched the same way. A name matching nothing gives an empty list, and channel 1
    /// is used only when neither is given.
    /// </summary>
    [Theory]
    [InlineData("<Value>outlet</Value><Value>DEFAULT STOREFRONT</Value>", "B2B", "1,2")]
    [InlineData(null, "B2B, Outlet", "2,3")]
    [InlineData(null, "Nowhere", "")]
    [InlineData(null, null, "1")]
    public void Channels_ByNameIgnoringCase_ElseDefaultSetting_ElseChannel1(string? field, string? defaults, string expected)
    {
        var p = Product(Fields(field == null ? "" : F("channels", field)),
            Settings(defaults == null ? "" : Set("BigCommerceDefaultProductChannels", defaults)));
        Assert.Equal(expected, string.Join(",", p.Channels!));
    }

    [Fact]
    public void Validate_ThrowsForVariantsWithoutDimension()
    {
        // Variants with no dimension make Validate throw, while the same variants with one
        // dimension pass.
        const string variants = "<Variants><Variant id=\"1\"><Fields><Field name=\"sku\">A</Field></Fields></Variant></Variants>";
        Assert.ThrowsAny<Exception>(() => Product(variants, Settings()).Validate());
        Product($"<VariantDimensions>{Dim("Size")}</VariantDimensions>{variants}", Settings()).Validate();
    }

    /// <summary>
    /// Takes the latest of the product and variant dates: row one ends on the second variant's
    /// date, and row two on the product's, which is later than both. One variant without a syncdate
    /// makes the result null.
    /// </summary>
    [Theory]
    [InlineData("2026-03-01", "2026-03-02", "2026-03-05", "2026-03-05")]
    [InlineData("2026-03-09", "2026-03-02", "2026-03-05", "2026-03-09")]
    [InlineData("2026-03-01", "2026-03-02", null, null)]
    public void BcModifiedDate_LatestOfProductAndVariants_NullWhenAVariantLacksIt(string product, string v1, string? v2, string? expected)
    {
        string Variant(string? date) => $"<Variant>{Fields(F("sku", "s"), date == null ? "" : F("syncdate", date))}</Variant>";
        var p = Product(Fields(F("syncdate", product)) + $"<Variants>{Variant(v1)}{Variant(v2)}</Variants>", Settings());
        Assert.Equal(expected == null ? null : DateTimeOffset.Parse(expected + "T00:00:00Z", CultureInfo.InvariantCulture), p.BcModifiedDate);
    }


    /// <summary>
    /// Field "drop" hits the mapping for Drop, so names match without case. Empty templates give
    /// the caption Absatz as the name and "8,5 mm" formatted for de-DE. Templates fill {Caption},
    /// {Unit} and {Value}, the last with the raw "8.5", giving "Absatz (mm)" and "8.5mm". The
    /// unmapped Sole keeps its name and text.
    /// </summary>
    [Theory]
    [InlineData("", "", "drop", "8.5", "Absatz", "8,5 mm")]
    [InlineData("{Caption} ({Unit})", "{Value}{Unit}", "Drop", "8.5", "Absatz (mm)", "8.5mm")]
    [InlineData("{Caption}", "{Value}{Unit}", "Sole", "8.5", "Sole", "8.5")]
    public void CustomField_NameAndValueFromMappingAndTemplates_UnmappedKeptRaw(string captionTemplate, string valueTemplate,
        string name, string text, string expectedName, string expectedValue)
    {
        var s = Settings(Set("BigCommerceCaptionTemplate", captionTemplate) + Set("BigCommerceValueTemplate", valueTemplate),
            Map("Drop", "HeelDrop", "Absatz", "mm"));
        var field = Product(Fields(F(name, text)), s).CustomFields!.Single();
        Assert.Equal((expectedName, expectedValue), (field.Name, field.Value));
    }

    [Fact]
    public void CustomFields_PairByExactName_UnmatchedStoreFieldsDeleted_NullWhenEitherSideNull()
    {
        var s = Settings();
        var ec = new List<EcCustomField> { new(null, "Material", X("Mesh"), s), new(null, "Color", X("Red"), s) };
        var bc = new InlineResponse2003
        {
            Data = { new() { Id = 6, Name = "material" }, new() { Id = 5, Name = "Material" }, new() { Id = 7, Name = "Old" } }
        };
        // Names pair exactly: Material takes id 5, not the 6 of "material", and Color gets no id,
        // so it is created.
        Assert.Equal(new int?[] { 5, null }, EcCustomField.ToBcModel(ec, bc).Select(c => c.Id));
        // Store fields that no source field claims, "material" and "Old", are to be deleted.
        Assert.Equal(new int?[] { 6, 7 }, EcCustomField.GetToBeDelete(ec, bc)!.Select(c => c.Id));
        // A null list on either side gives null, not an empty list.
        Assert.Null(EcCustomField.GetToBeDelete(null, bc));
        Assert.Null(EcCustomField.GetToBeDelete(ec, null));
    }


    private static EcImages Images(params string?[] names)
    {
        var images = new EcImages();
        images.AddImage(10, names.Select((n, i) =>
            new XElement("Image", n == null ? null : new XAttribute("name", n), new XElement("Url", $"http://127.0.0.1/{i}.png"))));
        return images;
    }

    private static ProductImageCollectionResponse StoreImages(params int[] ids) =>
        new() { Data = ids.Select(id => new ProductImageFull(id, 10, null!, null!, false, 0, null!, null!)).ToList() };

    [Fact]
    public void Images_ReuseStoreIdsByPosition_DeleteExtras_FirstIsThumbnailWhenNoneFlagged()
    {
        var (images, many) = (Images(null, null), StoreImages(11, 12, 13));
        var sent = images.ToBcModel(many);
        // Store ids are reused by position, 11 and 12, and with none flagged the first image is
        // the thumbnail.
        Assert.Equal(new int?[] { 11, 12 }, sent.Select(i => i.Id));
        Assert.Equal(new bool?[] { true, false }, sent.Select(i => i.IsThumbnail));
        // The store image beyond the source count, 13, is deleted.
        Assert.Equal(new[] { 13 }, images.GetToBeDelete(many));
        // With one store image, the second source image gets no id and is created, and nothing is
        // deleted.
        Assert.Equal(new int?[] { 11, null }, images.ToBcModel(StoreImages(11)).Select(i => i.Id));
        Assert.Empty(images.GetToBeDelete(StoreImages(11)));
        // The image named IMAGE_URL becomes the thumbnail instead of the first.
        Assert.Equal(new bool?[] { false, true }, Images(null, "IMAGE_URL").ToBcModel().Select(i => i.IsThumbnail));
    }

    [Fact]
    public void Videos_KeepStoreIdOfSameVideoId_OtherStoreVideosDeleted()
    {
        var videos = new EcVideos();
        videos.AddVideo(10, XElement.Parse("<Field><Value>aaa</Value><Value>bbb</Value></Field>"));
        var bc = new ProductVideoCollectionResponse { Data = { new(1, 10, "bbb"), new(2, 10, "zzz") } };
        // bbb keeps store id 1 because the store holds that video id, while aaa gets none and is
        // created; output follows source order, and zzz is left for deletion.
        Assert.Equal(new int?[] { null, 1 }, videos.ToBcModel(bc).Select(v => v.Id));
        Assert.Equal(new int?[] { 2 }, videos.GetToBeDelete(bc));
    }


    [Fact]
    public void Variants_StoreVariantsNoSourceVariantLinksToAreDeleted()
    {
        var ec = EcVariant.Parse(10, new List<EcVariantDimension>(),
            new[] { XElement.Parse("<Variant id=\"1\"/>"), XElement.Parse("<Variant id=\"2\"/>") }, Settings(), Log).ToList();
        ec[0].BcVariantId = 100;
        ec[1].BcVariantId = 300;
        ProductVariantFull V(int id) => new(id, 10, $"S{id}", null!, null, null, null, null, null, null, null, null, null, null, null,
            null, null, null!, null!, null, null, null!, null!, null!, null!);
        var bc = new VariantCollectionResponse { Data = { V(100), V(200), V(300) } };
        // Store variant 200 is linked to no source variant. A null source list gives an empty
        // result, unlike custom fields, which give null.
        Assert.Equal(new int?[] { 200 }, EcVariant.GetToBeDelete(ec, bc).Select(v => v.Id));
        Assert.Empty(EcVariant.GetToBeDelete(null, bc));
    }

    [Fact]
    public void OptionValues_StoreValuesWhoseIdNoSourceValueHoldsAreDeleted()
    {
        var dim = EcVariantDimension.Parse(10, new[] { XElement.Parse(Dim("Size")) }, Settings()).Single();
        var values = new List<EcVariantOptionValue> { new(dim, "42", 0) { BcOptionValueId = 10 }, new(dim, "43", 1) { BcOptionValueId = 12 } };
        var bc = new ProductOptionFull(null, 1, 10, "Size", null, null, 0,
            new() { new(10, null, "42", 0), new(11, null, "41", 1), new(12, null, "43", 2) });
        // Only 11 is held by no source value; with no store option, nothing is deleted.
        Assert.Equal(new int?[] { 11 }, EcVariantOptionValue.GetToBeDelete(values, bc));
        Assert.Empty(EcVariantOptionValue.GetToBeDelete(values, null));
    }
}
