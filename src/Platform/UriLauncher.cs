using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace PelneVex.Platform;

/// <summary>
/// Открыть URI на компьютере курьера, заранее проверив, что у схемы есть обработчик:
/// http, https и ms-settings Windows открывает всегда, для прочих схем (например tel)
/// нужна зарегистрированная программа.
/// </summary>
public static class UriLauncher
{
    /// <summary>
    /// Открывает по порядку первый кандидат, который можно открыть на этом компьютере.
    /// </summary>
    public static bool OpenFirst(IEnumerable<string> candidates)
    {
        foreach (var candidate in candidates)
        {
            if (CanOpen(candidate) && Open(candidate)) return true;
        }
        return false;
    }

    /// <summary>Веб-схемы и ms-settings открываются всегда, прочие — если в реестре есть URL Protocol.</summary>
    public static bool CanOpen(string uri)
    {
        var colon = uri.IndexOf(':');
        if (colon <= 0) return false;
        var scheme = uri[..colon].ToLowerInvariant();
        if (scheme is "http" or "https" or "ms-settings") return true;
        try
        {
            using var key = Registry.ClassesRoot.OpenSubKey(scheme);
            return key?.GetValue("URL Protocol") is not null;
        }
        catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException)
        {
            return false;
        }
    }

    public static bool Open(string uri)
    {
        try
        {
            using var _ = Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }

    /// <remarks>
    /// Номер экстренной службы по региону системы: 911 в США и Канаде, 000 в Австралии,
    /// 111 в Новой Зеландии, в остальных случаях 112.
    /// </remarks>
    public static string EmergencyNumber()
    {
        string region;
        try { region = RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        catch (ArgumentException) { region = ""; }
        return region.ToUpperInvariant() switch
        {
            "US" or "CA" => "911",
            "AU" => "000",
            "NZ" => "111",
            _ => "112"
        };
    }
}
