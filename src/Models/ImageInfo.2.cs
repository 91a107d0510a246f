using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media.Imaging;

namespace TheRevealer.Models;

/// <summary>
/// Represents a loaded image (or PDF page) with its rendered WinUI WriteableBitmap.
/// </summary>
public sealed class ImageInfo
{
    /// <summary>
    /// WinUI BitmapImage (for Image.Source display).
    /// </summary>
    public BitmapImage? BitmapImage { get; set; }
    /// <summary>
    /// Pixel source for comparisons; GetPixels reads from this, not from BitmapImage.
    /// </summary>
    public WriteableBitmap? Bitmap { get; set; }

    public string FilePath { get; set; } = string.Empty;

    public int Width { get; set; }
    public int Height { get; set; }

    public int TotalPages { get; set; } = 1;
    public int CurrentPage { get; set; }

    /// <summary>
    /// Set elsewhere; nothing here reads it.
    /// </summary>
    public bool Rendered { get; set; }

    /// <summary>
    /// Extracts the pixel buffer as a byte array.
    /// </summary>
    public byte[]? GetPixels()
    {
        // Null means no pixels yet, which the PixelOps methods turn into a 1x1 placeholder result.
        if (Bitmap == null) return null;

        using var stream = Bitmap.PixelBuffer.AsStream();
        // Copies the whole pixel buffer into a fresh array, so later edits to it do not touch the
        // bitmap.
        var buffer = new byte[stream.Length];
        stream.ReadExactly(buffer);
        return buffer;
    }
}
