using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media.Imaging;
using TheRevealer.Models;

namespace TheRevealer.Services;

/// <summary>
/// Pixel comparison operations.
/// </summary>
public static class PixelOps
{
    /// <summary>
    /// Wraps PixelMath.ComputeDifference in a WinUI bitmap sized to image 1, returning the
    /// differing-pixel percentage too.
    /// </summary>
    public static (WriteableBitmap result, double diffPercentage) ComputeDifference(
        ImageInfo img1, ImageInfo img2, AlignmentOffset offset,
        byte highlightR = 255, byte highlightG = 0, byte highlightB = 0)
    {
        var p1 = img1.GetPixels();
        var p2 = img2.GetPixels();
        // Missing pixels or an empty first image yield a 1x1 placeholder bitmap rather than an
        // exception.
        if (p1 == null || p2 == null || img1.Width <= 0 || img1.Height <= 0)
            return (new WriteableBitmap(1, 1), 0.0);

        int w = img1.Width, h = img1.Height;
        // Sized to image 1 because every mode's output takes image 1's geometry regardless of
        // image 2's size.
        var buffer = new byte[w * h * 4];
        var diffPercent = PixelMath.ComputeDifference(
            p1, w, h, p2, img2.Width, img2.Height, offset, buffer,
            highlightR, highlightG, highlightB);

        var bmp = new WriteableBitmap(w, h);
        using (var stream = bmp.PixelBuffer.AsStream())
        {
            // The buffer length matches w*h*4, the PixelBuffer size of a w-by-h WriteableBitmap,
            // so the whole surface is replaced.
            stream.Write(buffer, 0, buffer.Length);
            // Invalidate makes the bitmap redraw with the newly written pixels.
            bmp.Invalidate();
            return (bmp, diffPercent);
        }
    }

    /// <summary>
    /// Same wrapping as ComputeDifference for the absolute-difference view.
    /// </summary>
    public static WriteableBitmap ComputeSubtract(
        ImageInfo img1, ImageInfo img2, AlignmentOffset offset)
    {
        var p1 = img1.GetPixels();
        var p2 = img2.GetPixels();
        if (p1 == null || p2 == null || img1.Width <= 0 || img1.Height <= 0)
            return new WriteableBitmap(1, 1);

        int w = img1.Width, h = img1.Height;
        var buffer = new byte[w * h * 4];
        PixelMath.ComputeSubtract(p1, w, h, p2, img2.Width, img2.Height, offset, buffer);

        var bmp = new WriteableBitmap(w, h);
        using (var stream = bmp.PixelBuffer.AsStream())
        {
            stream.Write(buffer, 0, buffer.Length);
            bmp.Invalidate();
            return bmp;
        }
    }

    /// <summary>
    /// Same wrapping for the blend view; opacity is clamped inside PixelMath.
    /// </summary>
    public static WriteableBitmap ComputeOverlay(
        ImageInfo img1, ImageInfo img2, AlignmentOffset offset, double opacity)
    {
        var p1 = img1.GetPixels();
        var p2 = img2.GetPixels();
        if (p1 == null || p2 == null || img1.Width <= 0 || img1.Height <= 0)
            return new WriteableBitmap(1, 1);

        int w = img1.Width, h = img1.Height;
        var buffer = new byte[w * h * 4];
        PixelMath.ComputeOverlay(p1, w, h, p2, img2.Width, img2.Height, offset, opacity, buffer);

        var bmp = new WriteableBitmap(w, h);
        using (var stream = bmp.PixelBuffer.AsStream())
        {
            stream.Write(buffer, 0, buffer.Length);
            bmp.Invalidate();
            return bmp;
        }
    }
}
