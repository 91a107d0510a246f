/*
 * Shows two images or document pages side by side and builds overlay, difference and subtract
 * views from them. Each of the two slots holds an open DocumentLoader, a zero-based page index and
 * the ImageInfo of its current page. Loading from the picker, the command line or drag and drop,
 * and page navigation, all end in OnImageLoaded. OnImageLoaded refreshes the side-by-side sources,
 * the alignment offset, the composed views, the zoom and the status line. The composed views need
 * both slots filled and are rebuilt when either image, the alignment, the opacity or the highlight
 * color changes. One shared zoom factor applies to every image control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using TheRevealer.Models;
using TheRevealer.Services;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI;
using WinRT.Interop;

namespace TheRevealer;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// The page currently shown for each slot; both must be non-null before alignment or any
    /// composed view is computed.
    /// </summary>
    private ImageInfo? _image1;
    private ImageInfo? _image2;
    /// <summary>
    /// Open documents per slot; loading a new one disposes the previous loader, and both are
    /// disposed when the window closes.
    /// </summary>
    private DocumentLoader? _doc1;
    private DocumentLoader? _doc2;
    /// <summary>
    /// Zero-based page indexes into _doc1 and _doc2; the page labels show them plus one.
    /// </summary>
    private int _page1;
    private int _page2;
    /// <summary>
    /// Offset of image 2 relative to image 1, passed to every PixelOps call; the default means no
    /// shift and is used whenever alignment is off or cannot be computed.
    /// </summary>
    private AlignmentOffset _alignment;
    /// <summary>
    /// Shared zoom factor, kept between 0.1 and 10 by the zoom handlers; exactly 1.0 means fit to
    /// the available space rather than actual pixel size.
    /// </summary>
    private double _zoomLevel = 1.0;
    /// <summary>
    /// Last percentage returned by ComputeDifference, cached so UpdateStatus can show it without
    /// recomputing.
    /// </summary>
    private double _diffPercentage;
    /// <summary>
    /// Highlight color for differing pixels, red until changed in the color dialog.
    /// </summary>
    private byte _highlightR = 255;
    private byte _highlightG = 0;
    private byte _highlightB = 0;

    public MainWindow()
    {
        InitializeComponent();
        Title = "TheRevealer";
        ExtendsContentIntoTitleBar = true;
        // The AppTitleBar element becomes the draggable title area once content extends into the
        // title bar.
        SetTitleBar(AppTitleBar);
        AppWindow.Resize(new Windows.Graphics.SizeInt32(1000, 700));
        AppWindow.SetIcon("Assets/TheRevealer.ico");

        SetupKeyboardShortcuts();

        // Closing the window releases both document loaders.
        Closed += MainWindow_Closed;
    }

    private void MainWindow_Closed(object sender, WindowEventArgs args)
    {
        _doc1?.Dispose();
        _doc1 = null;
        _doc2?.Dispose();
        _doc2 = null;
    }

    /// <summary>Load two specific files (called from command line).</summary>
    public async Task LoadFilesAsync(string file1, string file2)
    {
        // Loads one file after the other, so slot 1 is filled before slot 2; the composed views
        // appear only after the second load, since they need both images.
        await LoadDocumentAsync(1, file1);
        await LoadDocumentAsync(2, file2);
    }

    /// <summary>
    /// Ctrl+1 and Ctrl+2 open the pickers, and Ctrl with plus, minus or 0 zooms. Ctrl+A toggles
    /// alignment. Plain arrows move whichever documents have several pages, Ctrl+arrows move only
    /// document 1 and Shift+arrows only document 2.
    /// </summary>
    private void SetupKeyboardShortcuts()
    {
        AddAccel(VirtualKey.Number1, VirtualKeyModifiers.Control,
            (_, _) => OpenImage1_Click(null, null));
        AddAccel(VirtualKey.Number2, VirtualKeyModifiers.Control,
            (_, _) => OpenImage2_Click(null, null));
        AddAccel(VirtualKey.Add, VirtualKeyModifiers.Control,
            (_, _) => ZoomIn_Click(null, null));
        AddAccel(VirtualKey.Subtract, VirtualKeyModifiers.Control,
            (_, _) => ZoomOut_Click(null, null));
        AddAccel(VirtualKey.Number0, VirtualKeyModifiers.Control,
            (_, _) => ZoomFit_Click(null, null));
        // Setting IsChecked from code does not raise Click, so the handler is called directly to
        // recompute or clear the offset.
        AddAccel(VirtualKey.A, VirtualKeyModifiers.Control,
            (_, _) => { AlignCheck.IsChecked = !(AlignCheck.IsChecked ?? false); AlignCheck_Click(null, null); });

        AddAccel(VirtualKey.Left, VirtualKeyModifiers.None,
            (_, _) => NavigateBothOrSingle(-1));
        AddAccel(VirtualKey.Right, VirtualKeyModifiers.None,
            (_, _) => NavigateBothOrSingle(1));
        AddAccel(VirtualKey.Left, VirtualKeyModifiers.Control,
            (_, _) => NavigatePageAsync(1, -1));
        AddAccel(VirtualKey.Right, VirtualKeyModifiers.Control,
            (_, _) => NavigatePageAsync(1, 1));
        AddAccel(VirtualKey.Left, VirtualKeyModifiers.Shift,
            (_, _) => NavigatePageAsync(2, -1));
        AddAccel(VirtualKey.Right, VirtualKeyModifiers.Shift,
            (_, _) => NavigatePageAsync(2, 1));
    }

    /// <summary>
    /// Accelerators attached to the root grid fire while focus is anywhere inside it.
    /// </summary>
    private void AddAccel(VirtualKey key, VirtualKeyModifiers mods,
        TypedEventHandler<KeyboardAccelerator, KeyboardAcceleratorInvokedEventArgs> handler)
    {
        var accel = new KeyboardAccelerator { Key = key, Modifiers = mods };
        accel.Invoked += handler;
        RootGrid.KeyboardAccelerators.Add(accel);
    }

    // --- Open image pickers ---

    private async void OpenImage1_Click(object? sender, RoutedEventArgs? e)
    {
        await OpenImageAsync(1);
    }

    private async void OpenImage2_Click(object? sender, RoutedEventArgs? e)
    {
        await OpenImageAsync(2);
    }

    private async Task OpenImageAsync(int slot)
    {
        var picker = new FileOpenPicker();
        // PDF is offered alongside the raster types; DocumentLoader decides by extension how to
        // open the chosen file.
        foreach (var ext in new[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tiff", ".tif", ".webp", ".svg", ".pdf" })
            picker.FileTypeFilter.Add(ext);
        picker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;

        // A desktop WinUI picker has to be tied to its owner window's handle before it can be
        // shown.
        var hwnd = WindowNative.GetWindowHandle(this);
        InitializeWithWindow.Initialize(picker, hwnd);

        StorageFile? file = await picker.PickSingleFileAsync();
        if (file != null)
            await LoadDocumentAsync(slot, file.Path);
    }

    /// <summary>
    /// Always starts a newly opened document at page zero and swaps the slot's loader before that
    /// page is decoded. If the file cannot be opened at all, the slot keeps its previous document
    /// and image.
    /// </summary>
    private async Task LoadDocumentAsync(int slot, string path)
    {
        var doc = await DocumentLoader.OpenAsync(path);
        if (doc == null) return;

        int page = 0;
        if (slot == 1)
        {
            _doc1?.Dispose();
            _doc1 = doc;
            _page1 = page;
        }
        else
        {
            _doc2?.Dispose();
            _doc2 = doc;
            _page2 = page;
        }

        // A null page leaves the slot's image and the views as they were.
        var img = await doc.LoadPageAsync(page);
        if (img == null) return;

        if (slot == 1)
            _image1 = img;
        else
            _image2 = img;

        // UpdatePageNav runs after OnImageLoaded so the navigation bar reflects the new page count
        // and index.
        OnImageLoaded();
        UpdatePageNav();
    }

    private void OnImageLoaded()
    {
        // Prefers the BitmapImage built from the undecoded file stream for display and falls back
        // to the decoded WriteableBitmap.
        if (_image1 != null)
            SbsImage1.Source = (ImageSource?)_image1.BitmapImage ?? _image1.Bitmap;
        if (_image2 != null)
            SbsImage2.Source = (ImageSource?)_image2.BitmapImage ?? _image2.Bitmap;

        // Alignment is recomputed before the composed views because all of them read _alignment.
        if (AlignCheck.IsChecked == true)
            RecomputeAlignment();

        UpdateComputedViews();
        ApplyZoom();
        UpdateStatus();
    }

    // --- Page navigation ---

    private async void NavigatePageAsync(int slot, int delta)
    {
        // Targets outside the page range are ignored, so the first and last pages act as stops.
        // The index advances only once the new page has decoded, so a failed load keeps the
        // current page.
        if (slot == 1 && _doc1 != null)
        {
            int newPage = _page1 + delta;
            if (newPage < 0 || newPage >= _doc1.PageCount) return;
            var img = await _doc1.LoadPageAsync(newPage);
            if (img != null)
            {
                _page1 = newPage;
                _image1 = img;
                OnImageLoaded();
                UpdatePageNav();
            }
        }
        else if (slot == 2 && _doc2 != null)
        {
            int newPage = _page2 + delta;
            if (newPage < 0 || newPage >= _doc2.PageCount) return;
            var img = await _doc2.LoadPageAsync(newPage);
            if (img != null)
            {
                _page2 = newPage;
                _image2 = img;
                OnImageLoaded();
                UpdatePageNav();
            }
        }
    }

    /// <summary>
    /// Each multi-page document moves on its own. If document 1 is on its last page and document 2
    /// is not, Next advances only document 2. The views refresh once at the end, and only if either
    /// page changed.
    /// </summary>
    private async void NavigateBothAsync(int delta)
    {
        bool changed = false;
        if (_doc1 != null && _doc1.PageCount > 1)
        {
            int newPage = _page1 + delta;
            if (newPage >= 0 && newPage < _doc1.PageCount)
            {
                var img = await _doc1.LoadPageAsync(newPage);
                if (img != null) { _page1 = newPage; _image1 = img; changed = true; }
            }
        }
        if (_doc2 != null && _doc2.PageCount > 1)
        {
            int newPage = _page2 + delta;
            if (newPage >= 0 && newPage < _doc2.PageCount)
            {
                var img = await _doc2.LoadPageAsync(newPage);
                if (img != null) { _page2 = newPage; _image2 = img; changed = true; }
            }
        }
        if (changed)
        {
            OnImageLoaded();
            UpdatePageNav();
        }
    }

    /// <summary>
    /// Single-page documents are never moved, so plain arrows act on both slots only when both have
    /// several pages.
    /// </summary>
    private void NavigateBothOrSingle(int delta)
    {
        bool has1 = _doc1 != null && _doc1.PageCount > 1;
        bool has2 = _doc2 != null && _doc2.PageCount > 1;
        if (has1 && has2) NavigateBothAsync(delta);
        else if (has1) NavigatePageAsync(1, delta);
        else if (has2) NavigatePageAsync(2, delta);
    }

    /// <summary>
    /// The whole bar is hidden unless some document has more than one page. Each slot's box shows
    /// only for a multi-page slot, and the combined box only when both are.
    /// </summary>
    private void UpdatePageNav()
    {
        bool has1 = _doc1 != null && _doc1.PageCount > 1;
        bool has2 = _doc2 != null && _doc2.PageCount > 1;
        bool anyMulti = has1 || has2;

        PageNavBar.Visibility = anyMulti ? Visibility.Visible : Visibility.Collapsed;
        if (!anyMulti) return;

        Nav1Box.Visibility = has1 ? Visibility.Visible : Visibility.Collapsed;
        if (has1)
            Page1Label.Text = $"Image 1: Page {_page1 + 1}/{_doc1!.PageCount}";

        NavBothBox.Visibility = (has1 && has2) ? Visibility.Visible : Visibility.Collapsed;

        Nav2Box.Visibility = has2 ? Visibility.Visible : Visibility.Collapsed;
        if (has2)
            Page2Label.Text = $"Image 2: Page {_page2 + 1}/{_doc2!.PageCount}";
    }

    private void PrevPage1_Click(object sender, RoutedEventArgs e) => NavigatePageAsync(1, -1);
    private void NextPage1_Click(object sender, RoutedEventArgs e) => NavigatePageAsync(1, 1);
    private void PrevPage2_Click(object sender, RoutedEventArgs e) => NavigatePageAsync(2, -1);
    private void NextPage2_Click(object sender, RoutedEventArgs e) => NavigatePageAsync(2, 1);
    private void PrevBoth_Click(object sender, RoutedEventArgs e) => NavigateBothAsync(-1);
    private void NextBoth_Click(object sender, RoutedEventArgs e) => NavigateBothAsync(1);

    // --- Alignment ---

    private void AlignCheck_Click(object? sender, RoutedEventArgs? e)
    {
        // Unchecking resets the offset to zero, so the composed views go back to top-left
        // registration.
        if (AlignCheck.IsChecked == true)
            RecomputeAlignment();
        else
            _alignment = default;

        UpdateComputedViews();
        UpdateStatus();
    }

    private void RecomputeAlignment()
    {
        // Alignment needs decoded pixel bitmaps of both images; otherwise the offset falls back to
        // zero.
        if (_image1?.Bitmap == null || _image2?.Bitmap == null)
        {
            _alignment = default;
            return;
        }

        var px1 = _image1.GetPixels();
        var px2 = _image2.GetPixels();
        if (px1 == null || px2 == null)
        {
            _alignment = default;
            return;
        }

        // Passes both BGRA buffers with their own sizes; the stored result is read by every
        // composed view and by the status line.
        _alignment = ImageAligner.Compute(px1, _image1.Width, _image1.Height,
            px2, _image2.Width, _image2.Height);
    }

    // --- Computed views ---

    private void UpdateComputedViews()
    {
        // All three composed views need both images; with only one loaded they keep whatever
        // source they had.
        if (_image1 == null || _image2 == null) return;

        // The slider runs in percent and becomes image 1's weight in the overlay: 70 gives 0.7 for
        // image 1 and 0.3 for image 2.
        double opacity = OpacitySlider.Value / 100.0;

        var overlay = PixelOps.ComputeOverlay(_image1, _image2, _alignment, opacity);
        OverlayImage.Source = overlay;

        var (diff, pct) = PixelOps.ComputeDifference(_image1, _image2, _alignment,
            _highlightR, _highlightG, _highlightB);
        DiffImage.Source = diff;
        _diffPercentage = pct;

        var subtract = PixelOps.ComputeSubtract(_image1, _image2, _alignment);
        SubtractImage.Source = subtract;

        UpdateStatus();
    }

    private void ViewPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Switching views recomputes nothing; only the status text is refreshed.
        UpdateStatus();
    }

    private void OpacitySlider_ValueChanged(object sender,
        Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        // Only the overlay depends on opacity, so difference and subtract are not rebuilt here;
        // before both images exist even the label is left as it was.
        if (_image1 == null || _image2 == null) return;
        OpacityLabel.Text = $"{(int)OpacitySlider.Value}%";

        double opacity = OpacitySlider.Value / 100.0;
        var overlay = PixelOps.ComputeOverlay(_image1, _image2, _alignment, opacity);
        OverlayImage.Source = overlay;
    }

    private async void DiffColorButton_Click(object sender, RoutedEventArgs e)
    {
        // Alpha is turned off because ComputeDifference always writes the highlight fully opaque.
        var colorPicker = new ColorPicker
        {
            IsAlphaEnabled = false,
            Color = Color.FromArgb(255, _highlightR, _highlightG, _highlightB),
        };

        var dialog = new ContentDialog
        {
            Title = "Choose highlight color",
            Content = colorPicker,
            PrimaryButtonText = "OK",
            CloseButtonText = "Cancel",
            XamlRoot = Content.XamlRoot,
        };

        // Cancel leaves the color and the views unchanged.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            var c = colorPicker.Color;
            _highlightR = c.R;
            _highlightG = c.G;
            _highlightB = c.B;

            DiffColorPreview.Background = new SolidColorBrush(Color.FromArgb(255, _highlightR, _highlightG, _highlightB));

            // Only the difference view uses the highlight color, so it alone is rebuilt, and the
            // cached percentage is refreshed with it.
            if (_image1 != null && _image2 != null)
            {
                var (diff, pct) = PixelOps.ComputeDifference(_image1, _image2, _alignment,
                    _highlightR, _highlightG, _highlightB);
                DiffImage.Source = diff;
                _diffPercentage = pct;
                UpdateStatus();
            }
        }
    }

    // --- Zoom ---

    private void ZoomIn_Click(object sender, RoutedEventArgs e)
    {
        // Each step multiplies by 1.25, capped at 10. From 1.0, two steps give 1.5625, shown as
        // 156%.
        _zoomLevel = Math.Min(_zoomLevel * 1.25, 10.0);
        ApplyZoom();
        UpdateStatus();
    }

    private void ZoomOut_Click(object sender, RoutedEventArgs e)
    {
        // Divides by 1.25 with a floor of 0.1, so one step out from 1.0 gives 0.8.
        _zoomLevel = Math.Max(_zoomLevel / 1.25, 0.1);
        ApplyZoom();
        UpdateStatus();
    }

    private void ZoomFit_Click(object sender, RoutedEventArgs e)
    {
        // Returns to fit mode rather than to actual pixel size.
        _zoomLevel = 1.0;
        ApplyZoom();
        UpdateStatus();
    }

    private void ApplyZoom()
    {
        ApplyZoomToImage(SbsImage1, _image1);
        ApplyZoomToImage(SbsImage2, _image2);
        // The composed views are sized as their bitmaps are, from the larger width and height of
        // the two images.
        if (_image1 == null || _image2 == null) return;
        int width = Math.Max(_image1.Width, _image2.Width);
        int height = Math.Max(_image1.Height, _image2.Height);
        ApplyZoomToImage(OverlayImage, width, height);
        ApplyZoomToImage(DiffImage, width, height);
        ApplyZoomToImage(SubtractImage, width, height);
    }

    private void ApplyZoomToImage(Image imageCtrl, ImageInfo? info)
    {
        if (info != null) ApplyZoomToImage(imageCtrl, info.Width, info.Height);
    }

    private void ApplyZoomToImage(Image imageCtrl, int width, int height)
    {
        // A factor within 0.001 of 1.0 counts as fit, which absorbs rounding left by repeated 1.25
        // steps. NaN sizes let layout size the control, and Uniform keeps the aspect ratio.
        if (Math.Abs(_zoomLevel - 1.0) < 0.001)
        {
            imageCtrl.Stretch = Stretch.Uniform;
            imageCtrl.Width = double.NaN;
            imageCtrl.Height = double.NaN;
        }
        else
        {
            // Otherwise the control gets an explicit size from the pixel size: an 800x600 image at
            // 1.25 becomes 1000x750, and Fill stretches the source into that box.
            imageCtrl.Stretch = Stretch.Fill;
            imageCtrl.Width = width * _zoomLevel;
            imageCtrl.Height = height * _zoomLevel;
        }
    }

    // --- Status ---

    private void UpdateStatus()
    {
        if (_image1 != null)
        {
            // Numbers are formatted with the invariant culture, so the text does not depend on the
            // user's locale.
            string info = $"1: {Path.GetFileName(_image1.FilePath)} ({_image1.Width.ToString(CultureInfo.InvariantCulture)}x{_image1.Height.ToString(CultureInfo.InvariantCulture)})";
            File1Button.Content = info;
            File1Button.IsEnabled = true;
            ToolTipService.SetToolTip(File1Button, _image1.FilePath);
        }
        else
        {
            File1Button.Content = "Image 1: (none)";
            File1Button.IsEnabled = false;
            ToolTipService.SetToolTip(File1Button, null);
        }

        if (_image2 != null)
        {
            string info = $"2: {Path.GetFileName(_image2.FilePath)} ({_image2.Width.ToString(CultureInfo.InvariantCulture)}x{_image2.Height.ToString(CultureInfo.InvariantCulture)})";
            File2Button.Content = info;
            File2Button.IsEnabled = true;
            ToolTipService.SetToolTip(File2Button, _image2.FilePath);
        }
        else
        {
            File2Button.Content = "Image 2: (none)";
            File2Button.IsEnabled = false;
            ToolTipService.SetToolTip(File2Button, null);
        }

        var items = new List<string>();
        // The diff percentage appears only when both images are loaded and the offset only while
        // alignment is checked; the items are joined with vertical bars.
        if (_image1 != null && _image2 != null)
            items.Add($"Diff: {_diffPercentage.ToString("F1", CultureInfo.InvariantCulture)}%");
        items.Add($"Zoom: {(_zoomLevel * 100).ToString("F0", CultureInfo.InvariantCulture)}%");
        if (AlignCheck.IsChecked == true)
            items.Add($"Align: ({_alignment.Dx.ToString(CultureInfo.InvariantCulture)}, {_alignment.Dy.ToString(CultureInfo.InvariantCulture)})");
        InfoLabel.Text = string.Join(" | ", items);
    }

    // --- About ---

    private async void About_Click(object sender, RoutedEventArgs e)
    {
        // The configuration label is fixed text and is not read from the build.
        string config = "Release";
        string runtime = RuntimeInformation.FrameworkDescription;
        var asm = Assembly.GetExecutingAssembly();
        // The build time is taken as the assembly file's last write time in local time.
        DateTime buildDate = File.GetLastWriteTime(asm.Location);
        string built = buildDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // Commit and branch come from AssemblyMetadata attributes keyed GitCommit and GitBranch;
        // each falls back to unknown when absent.
        string gitHash = asm.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "GitCommit")?.Value ?? "unknown";
        string gitBranch = asm.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "GitBranch")?.Value ?? "unknown";

        var dialog = new ContentDialog
        {
            Title = "About TheRevealer",
            Content = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Text = "TheRevealer", FontSize = 18, FontWeight = FontWeights.Bold },
                    new TextBlock { Text = "Version 0.2.0" },
                    new TextBlock { Text = "Visual image comparison tool with side-by-side, overlay, and pixel difference modes."},
                    new TextBlock { Text = "Developer: Jane Doe <jane.doe@studio.example>" },
                    new TextBlock { Text = "© 2026 Jane Doe", Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"] },
                    new TextBlock { Text = "License: MIT" },
                    new TextBlock
                    {
                        Text = $"Runtime: {runtime}\nConfig: {config}\nBuilt: {built}\nGit: {gitHash} ({gitBranch})",
                        FontSize = 11,
                        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                        IsTextSelectionEnabled = true,
                    },
                }
            },
            CloseButtonText = "OK",
            XamlRoot = this.Content.XamlRoot,
        };
        await dialog.ShowAsync();
    }

    // --- Open in default viewer ---

    private void File1Button_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing until a document is loaded in that slot.
        if (_doc1 != null) OpenInDefaultViewer(_doc1.FilePath);
    }

    private void File2Button_Click(object sender, RoutedEventArgs e)
    {
        if (_doc2 != null) OpenInDefaultViewer(_doc2.FilePath);
    }

    private static void OpenInDefaultViewer(string filepath)
    {
        // Any failure to launch the viewer is caught and ignored, and the window carries on.
        try
        {
            // Shell execute opens the file with its associated application.
            Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });
        }
        catch { }
    }

    // --- Drag and drop ---

    private void Content_DragOver(object sender, DragEventArgs e)
    {
        // Accepting Copy is what allows the drop; data without storage items is not accepted.
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
            e.AcceptedOperation = DataPackageOperation.Copy;
    }

    private async void Content_Drop(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.StorageItems))
            return;

        var items = await e.DataView.GetStorageItemsAsync();
        // With two or more items, the first two fill slots 1 and 2 in order and the rest are
        // ignored.
        if (items.Count >= 2)
        {
            await LoadDocumentAsync(1, items[0].Path);
            await LoadDocumentAsync(2, items[1].Path);
        }
        else if (items.Count == 1)
        {
            // A single item goes to slot 1 when dropped on the left half of the drop target and to
            // slot 2 on the right half. On a 1000-pixel-wide target, x = 400 picks slot 1.
            var point = e.GetPosition(sender as UIElement);
            double centerX = (sender as FrameworkElement)!.ActualWidth / 2;
            int slot = point.X < centerX ? 1 : 2;
            await LoadDocumentAsync(slot, items[0].Path);
        }
    }
}
