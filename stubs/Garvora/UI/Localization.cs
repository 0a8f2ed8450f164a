// Stand-in for the maker's Garvora.UI.Localization: string tables read from embedded .resources in
// the culture of GarvoraLanguage.Current (null = the system's language), neutral as fallback.
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Garvora.UI.Localization;

public sealed record GarvoraLanguage(string Code, string Name)
{
    static readonly GarvoraLanguage[] Known =
        [new("en", "English"), new("ru", "Русский"), new("ka", "ქართული")];

    /// <summary>The chosen language; null follows the system's.</summary>
    public static GarvoraLanguage? Current { get; set; }

    public static GarvoraLanguage? Of(string? code) => Known.FirstOrDefault(l => l.Code == code);

    public static CultureInfo Culture =>
        Current is { } l ? CultureInfo.GetCultureInfo(l.Code) : CultureInfo.CurrentUICulture;
}

public sealed class GarvoraStringTable(Assembly assembly, string resourceBaseName, string tableName)
{
    readonly ResourceManager _resources = new(resourceBaseName, assembly);

    public string Name { get; } = tableName;

    public string Get(string key) => _resources.GetString(key, GarvoraLanguage.Culture) ?? key;

    public string Format(string key, params (string name, object value)[] args)
    {
        var text = Get(key);
        foreach (var (name, value) in args)
            text = text.Replace("{" + name + "}", Convert.ToString(value, GarvoraLanguage.Culture));
        return text;
    }

    public string FormatPositional(string key, params object[] args) =>
        string.Format(GarvoraLanguage.Culture, Get(key), args);
}

public static class GarvoraStrings
{
    static readonly List<GarvoraStringTable> Tables = [];

    public static GarvoraStringTable Register(GarvoraStringTable table)
    {
        lock (Tables) Tables.Add(table);
        return table;
    }
}
