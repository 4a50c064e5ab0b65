using System.Globalization;
using System.Xml.Linq;
using Renraro.ShopifyConnector.Model;

namespace Renraro.ShopifyConnector.Utils;

/// <summary>
/// Reads the value of a Renraro Field element: a single value is the element's text, several values
/// are its Value children. Numbers and dates are read with the invariant culture.
/// </summary>
public static class EcApiParser
{
    public static string ToString(this XElement element) => element.Value;

    public static int? ToInt(this XElement element) =>
        int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;

    public static float? ToFloat(this XElement element) =>
        float.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

    public static double? ToDouble(this XElement element) =>
        double.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

    public static decimal? ToDecimal(this XElement element) =>
        decimal.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

    public static bool? ToBool(this XElement element) =>
        bool.TryParse(element.Value, out var value) ? value : null;

    public static DateTime? ToDate(this XElement element) =>
        DateTime.TryParse(element.Value, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var value) ? value : null;

    /// <summary>
    /// The enum member whose name equals the text ignoring case and underscores, so "radio_buttons"
    /// gives Radiobuttons.
    /// </summary>
    public static T? ToEnum<T>(this XElement element) where T : struct, Enum
    {
        var name = Enum.GetNames<T>().FirstOrDefault(n =>
            n.Equals(element.Value.Replace("_", "").Trim(), StringComparison.OrdinalIgnoreCase));
        return name is null ? null : Enum.Parse<T>(name);
    }

    /// <summary>
    /// One item per Value child, one item for a field with text and no children, none for an empty
    /// field.
    /// </summary>
    public static List<T> Multi<T>(this XElement element, Func<XElement, T> read)
    {
        if (element.HasElements)
            return element.Elements().Select(read).ToList();
        return string.IsNullOrEmpty(element.Value) ? new List<T>() : new List<T> { read(element) };
    }

    /// <summary>
    /// The value as the culture writes it (a number is read invariantly and written with the
    /// culture), followed by a space and the mapping's unit when it has one.
    /// </summary>
    public static string ToFormattedString(this XElement element, CultureInfo culture, EcMapping mapping)
    {
        var value = element.ToDecimal()?.ToString(culture) ?? element.Value;
        return string.IsNullOrEmpty(mapping.Unit) ? value : $"{value} {mapping.Unit}";
    }
}
