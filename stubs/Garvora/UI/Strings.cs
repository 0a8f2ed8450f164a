// Stand-in for the maker's Garvora.UI.Strings: the shared settings texts in English, Russian and Georgian.
using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

public static class UiStrings
{
    public static string LanguageSystem => T("System language", "Язык системы", "სისტემის ენა");
    public static string ThemeTitle => T("Theme", "Тема", "თემა");
    public static string ThemeSystem => T("As in system", "Как в системе", "სისტემის მიხედვით");
    public static string ThemeLight => T("Light", "Светлая", "ღია");
    public static string ThemeDark => T("Dark", "Тёмная", "მუქი");
    public static string SizeTitle => T("Text size", "Размер текста", "ტექსტის ზომა");
    public static string SizeNormal => T("Normal", "Обычный", "ჩვეულებრივი");
    public static string SizeLarger => T("Larger", "Крупнее", "გადიდებული");

    static string T(string en, string ru, string ka) => GarvoraLanguage.Culture.TwoLetterISOLanguageName switch
    {
        "ru" => ru,
        "ka" => ka,
        _ => en,
    };
}
