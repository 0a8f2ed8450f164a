// Stand-in for the maker's Garvora.Platform notifications, portable part: the notification built from
// push data, its Windows toast XML and tags, and the ingress that hands incoming pushes on.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Garvora.Core.Support;

namespace Garvora.Platform
{
    public sealed record AppPackageInfo(bool IsPackaged, string? FamilyName);
}

namespace Garvora.Platform.Notifications
{
    public interface INotificationPresenter
    {
        void Show(string toastXml, string tag, string group, DateTimeOffset? expiresAt = null);

        void Remove(string tag, string group);
    }

    public sealed record AppNotification(IReadOnlyDictionary<string, string> Data, bool Sound)
    {
        public string Title { get; init; } = "";

        public string Body { get; init; } = "";

        /// <summary>Notifications with one key replace each other.</summary>
        public string CollapseKey { get; init; } = "";

        public static AppNotification FromData(IReadOnlyDictionary<string, string> data, bool sound) =>
            new(data, sound)
            {
                Title = data.GetValueOrDefault("title") ?? "",
                Body = data.GetValueOrDefault("body") ?? "",
                CollapseKey = data.GetValueOrDefault("collapseKey") ?? data.GetValueOrDefault("id") ?? "default",
            };
    }

    public static class ToastXml
    {
        /// <summary>A ToastGeneric toast; with an orderId it opens {app}://order/{orderId}.</summary>
        public static string Build(string app, AppNotification notification)
        {
            var toast = new XElement("toast",
                new XElement("visual",
                    new XElement("binding", new XAttribute("template", "ToastGeneric"),
                        new XElement("text", notification.Title),
                        new XElement("text", notification.Body))));
            if (notification.Data.GetValueOrDefault("orderId") is { Length: > 0 } orderId)
            {
                toast.Add(new XAttribute("launch", $"{app}://order/{Uri.EscapeDataString(orderId)}"),
                    new XAttribute("activationType", "protocol"));
            }
            if (!notification.Sound)
                toast.Add(new XElement("audio", new XAttribute("silent", "true")));
            return toast.ToString(SaveOptions.DisableFormatting);
        }
    }

    public static class NotificationTag
    {
        const int MaxLength = 64;

        /// <summary>The toast tag for a key; Windows takes at most 64 characters, so longer keys are cut and hashed.</summary>
        public static string For(string key) => key.Length <= MaxLength
            ? key
            : key[..(MaxLength - 17)] + "-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..16];

        /// <summary>The toast group: one per key, so a toast is replaced or removed by the same key.</summary>
        public static string GroupFor(string key) => For(key);
    }

    /// <summary>Where incoming pushes arrive (from the WNS provider); each is signalled, and shown when nobody listens.</summary>
    public sealed class NotificationCenter(string app, INotificationPresenter presenter, ICoreLog? log = null)
    {
        public event Action<AppNotification>? Signal;

        public void Receive(IReadOnlyDictionary<string, string> data)
        {
            var notification = AppNotification.FromData(data, sound: true);
            try
            {
                if (Signal is { } signal)
                    signal(notification);
                else if (notification.Title.Length > 0)
                    presenter.Show(ToastXml.Build(app, notification),
                        NotificationTag.For(notification.CollapseKey), NotificationTag.GroupFor(notification.CollapseKey));
            }
            catch (Exception ex)
            {
                log?.Warn("notify", "incoming push not handled", ex);
            }
        }
    }
}
