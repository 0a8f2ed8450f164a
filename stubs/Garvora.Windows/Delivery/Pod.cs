// Stand-in for the maker's Garvora.Delivery.Windows.Pod: the proof-of-delivery photo. There is no
// camera device here, so the photo is taken from a file.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Garvora.UI.Controls;
using Microsoft.Win32;

namespace Garvora.Delivery.Windows.Pod;

public sealed class PodCameraView : UserControl
{
    readonly Image _image = new() { Stretch = Stretch.Uniform, MaxHeight = 320 };
    readonly TextBlock _message = new() { TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, Margin = new(0, 8, 0, 8) };
    readonly Button _fromFile = new() { MinHeight = 44, Padding = new(14, 4, 14, 4), HorizontalAlignment = HorizontalAlignment.Center };
    readonly Button _retake = new() { MinHeight = 44, Padding = new(14, 4, 14, 4), HorizontalAlignment = HorizontalAlignment.Center };

    public PodCameraView()
    {
        _message.SetResourceReference(TextBlock.StyleProperty, "Garvora.Text.Caption");
        _fromFile.Click += (_, _) => PickFile();
        _retake.Click += (_, _) => Clear();
        var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(_image);
        panel.Children.Add(_message.TestId("pod-camera-message"));
        panel.Children.Add(_fromFile.TestId("pod-from-file"));
        panel.Children.Add(_retake.TestId("pod-retake"));
        var frame = new Border { BorderThickness = new(1), CornerRadius = new(6), Padding = new(12), Child = panel };
        frame.SetResourceReference(Border.BorderBrushProperty, "Garvora.Border");
        Content = frame;
        Loaded += (_, _) => Show(null);
    }

    public string ShutterText { get; set; } = "Take photo";
    public string RetakeText { get; set; } = "Retake";
    public string FromFileText { get; set; } = "From file";
    public string OpenSettingsText { get; set; } = "Open settings";
    public string NoCameraText { get; set; } = "No camera";
    public string NoAccessText { get; set; } = "No camera access";
    public string UnavailableText { get; set; } = "Camera unavailable";
    public string FileErrorText { get; set; } = "The file could not be read";
    public string FileDialogTitle { get; set; } = "Photo";
    public string FileFilterName { get; set; } = "Images";

    public byte[]? Photo { get; private set; }

    public event Action<byte[]>? PhotoTaken;

    public event Action? PhotoCleared;

    void PickFile()
    {
        var dialog = new OpenFileDialog
        {
            Title = FileDialogTitle,
            Filter = FileFilterName + "|*.jpg;*.jpeg;*.png;*.bmp;*.gif",
            CheckFileExists = true,
        };
        if (dialog.ShowDialog(Window.GetWindow(this)) != true) return;
        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(dialog.FileName);
            _image.Source = Decode(bytes);
            Photo = bytes;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException or FileFormatException)
        {
            Show(FileErrorText);
            return;
        }
        Show(null);
        PhotoTaken?.Invoke(bytes);
    }

    void Clear()
    {
        Photo = null;
        _image.Source = null;
        Show(null);
        PhotoCleared?.Invoke();
    }

    void Show(string? error)
    {
        var has = Photo is not null;
        _image.Visibility = has ? Visibility.Visible : Visibility.Collapsed;
        _message.Text = error ?? (has ? "" : NoCameraText);
        _message.Visibility = _message.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        _fromFile.Content = FromFileText;
        _fromFile.Visibility = has ? Visibility.Collapsed : Visibility.Visible;
        _retake.Content = RetakeText;
        _retake.Visibility = has ? Visibility.Visible : Visibility.Collapsed;
    }

    static BitmapImage Decode(byte[] bytes)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(bytes);
        image.EndInit();
        image.Freeze();
        return image;
    }
}
