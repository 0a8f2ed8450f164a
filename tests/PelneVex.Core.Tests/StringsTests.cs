/*
 * These tests check the localized courier string table: every key needs non-blank English text
 * that matches the neutral resources and differs across English, Russian and Georgian. Tab titles
 * must follow the current language, and format accessors must fill their placeholders. The tests
 * set the global GarvoraLanguage.Current and reset it to null afterwards. The "language"
 * collection keeps them from running in parallel with other tests in that collection.
 */
using System.Globalization;
using System.Resources;
using Garvora.UI.Localization;
using PelneVex.Strings;

namespace PelneVex.Core.Tests;

[Collection("language")]
public class StringsTests
{
    /// <summary>
    /// Reads every key under the given language; finally resets the global language even if a
    /// lookup throws.
    /// </summary>
    static Dictionary<string, string> In(string code)
    {
        GarvoraLanguage.Current = GarvoraLanguage.Of(code);
        try { return CourierStrings.AllKeys.ToDictionary(k => k, CourierStrings.Table.Get); }
        finally { GarvoraLanguage.Current = null; }
    }

    [Fact]
    public void EveryKeyHasItsOwnTextInEachLanguage()
    {
        var en = In("en");
        var ru = In("ru");
        var ka = In("ka");
        // Reads the neutral resources directly, without parent fallback, to compare them with the
        // English texts.
        var neutral = new ResourceManager("PelneVex.Strings.CourierStrings", typeof(CourierStrings).Assembly)
            .GetResourceSet(CultureInfo.InvariantCulture, true, false)!;
        foreach (var key in CourierStrings.AllKeys)
        {
            Assert.False(string.IsNullOrWhiteSpace(en[key]), key);
            Assert.Equal(neutral.GetString(key), en[key]);
            Assert.NotEqual(en[key], ru[key]);
            Assert.NotEqual(en[key], ka[key]);
            Assert.NotEqual(ru[key], ka[key]);
        }
    }

    [Fact]
    public void LanguageSwitchChangesTabTitles()
    {
        var titles = new[] { "en", "ru", "ka" }.Select(code =>
        {
            GarvoraLanguage.Current = GarvoraLanguage.Of(code);
            return CourierStrings.TabOrders;
        }).ToList();
        // ToList ran each lookup while its language was set, so resetting only after the loop is
        // enough.
        GarvoraLanguage.Current = null;
        Assert.Equal(3, titles.Distinct().Count());
    }

    [Fact]
    public void FormatAccessorsFillTheirPlaceholders()
    {
        GarvoraLanguage.Current = GarvoraLanguage.Of("en");
        try
        {
            var route = CourierStrings.RouteSummary("4.2", 17);
            Assert.Contains("4.2", route);
            Assert.Contains("17", route);
            Assert.Contains("12:30", CourierStrings.LcWaitUntil("12:30"));
            Assert.Contains("09:15", CourierStrings.YcSnapshotDataAt("09:15"));
            Assert.DoesNotContain("{", route + CourierStrings.LcWaitUntil("x") + CourierStrings.YcSnapshotDataAt("x"));
        }
        finally { GarvoraLanguage.Current = null; }
    }
}
