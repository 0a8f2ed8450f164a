/*
 * Holds the courier's navigator choice and location-sharing flag as one immutable record, read
 * once from a JSON file and rewritten whole on every change, after which Changed subscribers are
 * told.
 */
using System.Text.Json;

namespace PelneVex.Core;

/// <summary>The courier's own settings: the navigator app and location sharing, kept as JSON in the app data folder.</summary>
public sealed class CourierPrefs
{
    sealed record Data(string NavApp, bool ShareLocation);

    readonly string _path;
    Data _data = new(DefaultNavApp, true);

    /// <summary>Navigator ids: "google", "waze", "bing".</summary>
    public const string DefaultNavApp = "google";

    public CourierPrefs(string path)
    {
        _path = path;
        try
        {
            // A missing, unreadable or malformed file, or one that deserializes to null, leaves
            // the defaults: the google navigator with sharing on.
            if (File.Exists(path) && JsonSerializer.Deserialize<Data>(File.ReadAllText(path)) is { } saved) _data = saved;
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { }
    }

    public string NavApp => _data.NavApp;

    public bool ShareLocation => _data.ShareLocation;

    public event Action? Changed;

    public void SetNavApp(string id) => Save(_data with { NavApp = id });

    public void SetShareLocation(bool on) => Save(_data with { ShareLocation = on });

    void Save(Data data)
    {
        _data = data;
        // The parent folder is created first; if the write throws, _data already holds the new
        // value and Changed is not raised.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(data));
        Changed?.Invoke();
    }
}
