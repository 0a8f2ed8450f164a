// Stand-in for the maker's Garvora.Core.* basics: connection state, the app data folder and a log
// that appends to a file there.
using Garvora.Core.Platform;

namespace Garvora.Core.Net
{
    public enum WsState { Disconnected, Connecting, Connected }
}

namespace Garvora.Core.Platform
{
    public sealed class AppDataLayout(string root)
    {
        public string Root { get; } = root;

        /// <summary>%LOCALAPPDATA%\{app} (~/.local/share/{app} elsewhere).</summary>
        public static AppDataLayout For(string app) =>
            new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app));
    }
}

namespace Garvora.Core.Support
{
    public interface ICoreLog
    {
        void Info(string area, string message);

        void Warn(string area, string message, Exception? ex = null);
    }

    public sealed class FileCoreLog(AppDataLayout layout) : ICoreLog
    {
        readonly string _path = Path.Combine(layout.Root, "logs", "app.log");

        public void Info(string area, string message) => Write("INFO", area, message);

        public void Warn(string area, string message, Exception? ex = null) =>
            Write("WARN", area, ex is null ? message : message + ": " + ex);

        void Write(string level, string area, string message)
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                File.AppendAllText(_path, $"{DateTimeOffset.Now:O} {level} [{area}] {message}{Environment.NewLine}");
            }
        }
    }
}
