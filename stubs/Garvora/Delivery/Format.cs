// Stand-in for the maker's Garvora.Delivery.Format: prices and contact links as the screens show them.
using System.Globalization;

namespace Garvora.Delivery.Format;

public static class DeliveryFormat
{
    public static string FormatPrice(decimal? total, string? currency) =>
        total is { } t ? t.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency : "—";
}

public static class DeliveryIntents
{
    static string? Digits(string phone)
    {
        var digits = new string(phone.Where(char.IsDigit).ToArray());
        return digits.Length < 3 ? null : digits;
    }

    public static string? TelUri(string phone) =>
        Digits(phone) is { } d ? "tel:" + (phone.TrimStart().StartsWith('+') ? "+" : "") + d : null;

    public static string? WhatsAppUrl(string phone) => Digits(phone) is { } d ? "https://wa.me/" + d : null;
}
