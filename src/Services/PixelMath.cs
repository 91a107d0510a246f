/*
 * Compares two images held as 4-byte-per-pixel buffers with blue, green, red and alpha in that
 * order, shifting the second image by an alignment offset over the first. Each of the three
 * methods walks every pixel of the first image and writes one opaque pixel of the same size into a
 * buffer the caller supplies. The methods share the same coordinate mapping and input checks, keep
 * no state between calls, and differ only in how they combine the two pixels: a highlight map, an
 * absolute difference, or a blend.
 */
using System;

namespace TheRevealer.Services;

/// <summary>
/// Pixel processing algorithms.
/// </summary>
public static class PixelMath
{
    /// <summary>
    /// A pixel counts as changed only when its summed B, G and R differences exceed this value, out
    /// of a maximum of 765.
    /// </summary>
    private const int DiffThreshold = 30;
    public static double ComputeDifference(
        byte[] p1, int w1, int h1,
        byte[] p2, int w2, int h2,
        AlignmentOffset offset,
        byte[] output,
        byte highlightR = 255, byte highlightG = 0, byte highlightB = 0)
    {
        ArgumentNullException.ThrowIfNull(p1);
        ArgumentNullException.ThrowIfNull(p2);
        ArgumentNullException.ThrowIfNull(output);
        // Empty or negative sizes, or buffers shorter than width times height times 4, give 0.0
        // and leave the output unwritten.
        if (w1 <= 0 || h1 <= 0) return 0.0;

        var p1Size = w1 * h1 * 4;
        var p2Size = w2 * h2 * 4;
        var outSize = w1 * h1 * 4;
        if (p1.Length < p1Size || p2.Length < p2Size || output.Length < outSize) return 0.0;

        int diffCount = 0;
        int totalPixels = w1 * h1;

        for (int y = 0; y < h1; y++)
        {
            for (int x = 0; x < w1; x++)
            {
                int idx1 = (y * w1 + x) * 4;
                // The first image's pixel (x, y) is compared with the second image's pixel (x -
                // Dx, y - Dy); with Dx = 5, column 5 meets column 0, and columns 0 to 4 fall
                // outside the second image.
                int x2 = x - offset.Dx;
                int y2 = y - offset.Dy;
                int outIdx = idx1;

                if (x2 < 0 || x2 >= w2 || y2 < 0 || y2 >= h2)
                {
                    // Pixels with no counterpart are dimmed to a quarter of the first image's
                    // brightness.
                    output[outIdx] = (byte)(p1[idx1] / 4);
                    output[outIdx + 1] = (byte)(p1[idx1 + 1] / 4);
                    output[outIdx + 2] = (byte)(p1[idx1 + 2] / 4);
                    output[outIdx + 3] = 255;
                }
                else
                {
                    int idx2 = (y2 * w2 + x2) * 4;
                    int bDiff = Math.Abs(p1[idx1] - p2[idx2]);
                    int gDiff = Math.Abs(p1[idx1 + 1] - p2[idx2 + 1]);
                    int rDiff = Math.Abs(p1[idx1 + 2] - p2[idx2 + 2]);
                    int totalDiff = rDiff + gDiff + bDiff;

                    if (totalDiff > DiffThreshold)
                    {
                        // The difference is scaled to 0..255, roughly a third of totalDiff, so the
                        // minimum never applies; a totalDiff of 90 gives intensity 30, and the
                        // default red highlight then writes R = 30, G = 0, B = 0.
                        int intensity = Math.Min(255, totalDiff * 255 / (3 * 255));
                        output[outIdx] = (byte)(highlightB * intensity / 255);
                        output[outIdx + 1] = (byte)(highlightG * intensity / 255);
                        output[outIdx + 2] = (byte)(highlightR * intensity / 255);
                        output[outIdx + 3] = 255;
                        diffCount++;
                    }
                    else
                    {
                        // Matching pixels are dimmed to a third so the highlighted changes stand
                        // out.
                        output[outIdx] = (byte)(p1[idx1] / 3);
                        output[outIdx + 1] = (byte)(p1[idx1 + 1] / 3);
                        output[outIdx + 2] = (byte)(p1[idx1 + 2] / 3);
                        output[outIdx + 3] = 255;
                    }
                }
            }
        }

        // The result is a percentage over all pixels of the first image, including those with no
        // counterpart, which never count as changed; 50 changed out of 200 gives 25.0.
        return totalPixels > 0 ? (diffCount * 100.0 / totalPixels) : 0.0;
    }

    public static void ComputeSubtract(
        byte[] p1, int w1, int h1,
        byte[] p2, int w2, int h2,
        AlignmentOffset offset,
        byte[] output)
    {
        ArgumentNullException.ThrowIfNull(p1);
        ArgumentNullException.ThrowIfNull(p2);
        ArgumentNullException.ThrowIfNull(output);
        if (w1 <= 0 || h1 <= 0) return;

        var p1Size = w1 * h1 * 4;
        var p2Size = w2 * h2 * 4;
        var outSize = w1 * h1 * 4;
        if (p1.Length < p1Size || p2.Length < p2Size || output.Length < outSize) return;

        for (int y = 0; y < h1; y++)
        {
            for (int x = 0; x < w1; x++)
            {
                int idx1 = (y * w1 + x) * 4;
                int x2 = x - offset.Dx;
                int y2 = y - offset.Dy;
                int outIdx = idx1;

                if (x2 < 0 || x2 >= w2 || y2 < 0 || y2 >= h2)
                {
                    // Only alpha is set here, so the colour bytes of pixels outside the second
                    // image keep whatever the output buffer already held.
                    output[outIdx + 3] = 255;
                }
                else
                {
                    int idx2 = (y2 * w2 + x2) * 4;
                    // Each channel is the absolute per-channel difference, so identical pixels
                    // come out black.
                    output[outIdx] = (byte)Math.Abs(p1[idx1] - p2[idx2]);
                    output[outIdx + 1] = (byte)Math.Abs(p1[idx1 + 1] - p2[idx2 + 1]);
                    output[outIdx + 2] = (byte)Math.Abs(p1[idx1 + 2] - p2[idx2 + 2]);
                    output[outIdx + 3] = 255;
                }
            }
        }
    }

    public static void ComputeOverlay(
        byte[] p1, int w1, int h1,
        byte[] p2, int w2, int h2,
        AlignmentOffset offset,
        double opacity,
        byte[] output)
    {
        ArgumentNullException.ThrowIfNull(p1);
        ArgumentNullException.ThrowIfNull(p2);
        ArgumentNullException.ThrowIfNull(output);
        if (w1 <= 0 || h1 <= 0) return;

        // Opacity is the second image's weight; values outside 0..1 are clamped first.
        opacity = Math.Clamp(opacity, 0.0, 1.0);
        double invOpacity = 1.0 - opacity;

        var p1Size = w1 * h1 * 4;
        var p2Size = w2 * h2 * 4;
        var outSize = w1 * h1 * 4;
        if (p1.Length < p1Size || p2.Length < p2Size || output.Length < outSize) return;

        for (int y = 0; y < h1; y++)
        {
            for (int x = 0; x < w1; x++)
            {
                int idx1 = (y * w1 + x) * 4;
                int x2 = x - offset.Dx;
                int y2 = y - offset.Dy;
                int outIdx = idx1;

                byte b1 = p1[idx1];
                byte g1 = p1[idx1 + 1];
                byte r1 = p1[idx1 + 2];

                if (x2 < 0 || x2 >= w2 || y2 < 0 || y2 >= h2)
                {
                    // With no counterpart, the first image still gets only its own weight, so it
                    // fades toward black as opacity rises.
                    output[outIdx] = (byte)(b1 * invOpacity);
                    output[outIdx + 1] = (byte)(g1 * invOpacity);
                    output[outIdx + 2] = (byte)(r1 * invOpacity);
                    output[outIdx + 3] = 255;
                }
                else
                {
                    int idx2 = (y2 * w2 + x2) * 4;
                    byte b2 = p2[idx2];
                    byte g2 = p2[idx2 + 1];
                    byte r2 = p2[idx2 + 2];

                    // The weights sum to 1, so the blend stays within 0..255 and the cast
                    // truncates any fraction; with opacity 0.3, 100 and 200 give 130.
                    output[outIdx] = (byte)(b1 * invOpacity + b2 * opacity);
                    output[outIdx + 1] = (byte)(g1 * invOpacity + g2 * opacity);
                    output[outIdx + 2] = (byte)(r1 * invOpacity + r2 * opacity);
                    output[outIdx + 3] = 255;
                }
            }
        }
    }

}
