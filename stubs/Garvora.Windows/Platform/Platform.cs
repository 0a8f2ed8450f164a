// Stand-in for the maker's Garvora.Platform, Windows part: the app's package identity, the courier:
// link registration, Windows toasts and WNS pushes.
using System.Text.Json;
using Garvora.Core.Support;
using Garvora.Sync;
using Microsoft.Win32;
using Windows.Networking.PushNotifications;
using Windows.UI.Notifications;
using XmlDocument = Windows.Data.Xml.Dom.XmlDocument;

namespace Garvora.Platform
{
    public static class WindowsAppPaths
    {
        static readonly Lazy<AppPackageInfo> Current = new(() =>
        {
            try
            {
                return new AppPackageInfo(true, global::Windows.ApplicationModel.Package.Current.Id.FamilyName);
            }
            catch (Exception)
            {
                return new AppPackageInfo(false, null); // no package identity
            }
        });

        /// <summary>Whether this process runs with package identity (MSIX), and its family name.</summary>
        public static AppPackageInfo Package() => Current.Value;
    }

    public static class ProtocolRegistration
    {
        /// <summary>Makes <c>{scheme}:</c> links open this executable for the current user (HKCU\Software\Classes).</summary>
        public static bool EnsureForCurrentUser(string scheme, string appName)
        {
            if (Environment.ProcessPath is not { } exe) return false;
            using var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + scheme);
            key.SetValue("", "URL:" + appName);
            key.SetValue("URL Protocol", "");
            using var command = key.CreateSubKey(@"shell\open\command");
            command.SetValue("", $"\"{exe}\" \"%1\"");
            return true;
        }
    }
}

namespace Garvora.Platform.Notifications
{
    /// <summary>Windows toasts. An unpackaged app registers its AppUserModelID under HKCU first; Windows may still refuse (the ctor throws).</summary>
    public sealed class WindowsToastPresenter : INotificationPresenter
    {
        readonly string _appId;
        readonly AppPackageInfo _package;
        readonly ICoreLog _log;
        readonly ToastNotifier _notifier;

        public WindowsToastPresenter(string appId, string displayName, string? iconPath, AppPackageInfo package, ICoreLog log)
        {
            _appId = appId;
            _package = package;
            _log = log;
            if (!package.IsPackaged)
            {
                using var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\AppUserModelId\" + appId);
                key.SetValue("DisplayName", displayName);
                if (iconPath is not null) key.SetValue("IconUri", iconPath);
            }
            _notifier = package.IsPackaged
                ? ToastNotificationManager.CreateToastNotifier()
                : ToastNotificationManager.CreateToastNotifier(appId);
        }

        public void Show(string toastXml, string tag, string group, DateTimeOffset? expiresAt = null)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(toastXml);
                _notifier.Show(new ToastNotification(doc) { Tag = tag, Group = group, ExpirationTime = expiresAt });
            }
            catch (Exception e)
            {
                _log.Warn("notify", "toast not shown", e);
            }
        }

        public void Remove(string tag, string group)
        {
            try
            {
                if (_package.IsPackaged) ToastNotificationManager.History.Remove(tag, group);
                else ToastNotificationManager.History.Remove(tag, group, _appId);
            }
            catch (Exception e)
            {
                _log.Warn("notify", "toast not removed", e);
            }
        }
    }

    /// <summary>Windows push (WNS) for the packaged app: its channel URI, and raw pushes (a JSON object of strings) handed to the ingress.</summary>
    public sealed class WnsPushProvider : IPushProvider, IDisposable
    {
        readonly NotificationCenter _ingress;
        readonly ICoreLog _log;
        PushNotificationChannel? _channel;
        bool _disposed;

        public WnsPushProvider(NotificationCenter ingress, AppPackageInfo package, ICoreLog log)
        {
            _ingress = ingress;
            _log = log;
            if (package.IsPackaged) _ = OpenAsync();
        }

        public string Name => "wns";

        public string? Channel => _channel?.Uri;

        public event Action<string>? ChannelChanged;

        async Task OpenAsync()
        {
            try
            {
                var channel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
                if (_disposed) return;
                channel.PushNotificationReceived += OnPush;
                _channel = channel;
                ChannelChanged?.Invoke(channel.Uri);
            }
            catch (Exception e)
            {
                _log.Warn("push", "WNS channel not opened", e);
            }
        }

        void OnPush(PushNotificationChannel sender, PushNotificationReceivedEventArgs args)
        {
            if (args.NotificationType != PushNotificationType.Raw) return;
            args.Cancel = true;
            try
            {
                if (JsonSerializer.Deserialize<Dictionary<string, string>>(args.RawNotification.Content) is { } data)
                    _ingress.Receive(data);
            }
            catch (JsonException e)
            {
                _log.Warn("push", "raw push is not a JSON object of strings", e);
            }
        }

        public void Dispose()
        {
            _disposed = true;
            if (_channel is { } channel) channel.PushNotificationReceived -= OnPush;
            _channel = null;
        }
    }
}
