using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace TheRevealer.Services;

/// <summary>
/// Result of an alignment computation.
/// </summary>
public record struct AlignmentOffset(int Dx, int Dy);

/// <summary>
/// Computes the pixel offset needed to align one image onto another
/// using SAD (Sum of Absolute Differences) over a multi-scale grayscale pyramid.
/// </summary>
public static class ImageAligner
{
    private const int PyramidLevels = 4;
    private const int DefaultMaxShift = 64;

    /// <summary>
    /// Computes the best (dx, dy) offset to apply to layer1 before compositing over layer2.
    /// Returns the pixel offset; compositing is the caller's responsibility.
    /// </summary>
    public static AlignmentOffset Compute(
        byte[] pixels1, int w1, int h1,
        byte[] pixels2, int w2, int h2,
        int maxShift = DefaultMaxShift)
    {
        ArgumentNullException.ThrowIfNull(pixels1);
        ArgumentNullException.ThrowIfNull(pixels2);
        if (w1 <= 0 || h1 <= 0 || w2 <= 0 || h2 <= 0)
            return default;
        // Each pixel takes 4 bytes (BGRA). An empty or short buffer gives a zero offset instead of
        // an exception.
        if (pixels1.Length < w1 * h1 * 4 || pixels2.Length < w2 * h2 * 4)
            return default;

        // Convert both to grayscale and build multi-scale pyramid.
        var g1 = ToGrayscale(pixels1, w1, h1);
        var g2 = ToGrayscale(pixels2, w2, h2);

        var pyramid1 = BuildPyramid(g1, w1, h1);
        var pyramid2 = BuildPyramid(g2, w2, h2);

        // Coarse-to-fine search: start at the smallest level.
        int offsetX = 0;
        int offsetY = 0;

        // The search runs from coarse to fine. Level 3 is 1/8 scale, so a wide shift costs few
        // comparisons there.
        for (int level = PyramidLevels - 1; level >= 0; level--)
        {
            var (lv1, lw1, lh1) = pyramid1[level];
            var (lv2, lw2, lh2) = pyramid2[level];
            int scale = 1 << level;
            int levelShift;

            if (level == PyramidLevels - 1)
            {
                // With the default maxShift of 64, the coarsest level searches plus or minus 8
                // pixels, a 17 x 17 grid of candidates. A maxShift below 8 gives 0 here, so only
                // the zero shift is tried.
                levelShift = maxShift / scale;
                offsetX = 0;
                offsetY = 0;
            }
            else
            {
                // Scale up from coarser level and add small search range.
                offsetX *= 2;
                offsetY *= 2;
                levelShift = 2;
            }

            long bestSad = long.MaxValue;
            int bestDx = offsetX;
            int bestDy = offsetY;

            for (int dy = offsetY - levelShift; dy <= offsetY + levelShift; dy++)
            {
                for (int dx = offsetX - levelShift; dx <= offsetX + levelShift; dx++)
                {
                    long sad = ComputeSad(lv1, lw1, lh1, lv2, lw2, lh2, dx, dy);
                    // The strict less-than keeps the first candidate on an exact tie, which is the
                    // smallest dy and then the smallest dx.
                    if (sad < bestSad)
                    {
                        bestSad = sad;
                        bestDx = dx;
                        bestDy = dy;
                    }
                }
            }

            offsetX = bestDx;
            offsetY = bestDy;
        }

        return new(offsetX, offsetY);
    }

    /// <summary>
    /// Converts BGRA pixel data to a grayscale byte array.
    /// </summary>
    public static byte[] ToGrayscale(byte[] pixels, int width, int height)
    {
        ArgumentNullException.ThrowIfNull(pixels);
        if (width <= 0 || height <= 0)
            return [];

        int count = width * height;
        if (pixels.Length < count * 4)
            throw new ArgumentException(
                $"Pixel buffer too small: expected at least {count * 4} bytes, got {pixels.Length}.");

        var gray = new byte[count];
        for (int i = 0; i < count; i++)
        {
            int s = i * 4;
            byte b = pixels[s];
            byte g = pixels[s + 1];
            byte r = pixels[s + 2];
            // Standard luminance formula.
            gray[i] = (byte)((299 * r + 587 * g + 114 * b) / 1000);
        }
        return gray;
    }

    /// <summary>
    /// Builds a downsampled pyramid. Level 0 = full resolution.
    /// </summary>
    private static List<(byte[] Data, int W, int H)> BuildPyramid(
        byte[] gray, int w, int h)
    {
        var pyramid = new List<(byte[] Data, int W, int H)>();
        pyramid.Add((gray, w, h));

        var currentData = gray;
        int cw = w, ch = h;

        for (int level = 1; level < PyramidLevels; level++)
        {
            // Math.Max keeps every level at least 1 x 1, so very small images still produce all
            // four levels.
            int nw = Math.Max(1, cw / 2);
            int nh = Math.Max(1, ch / 2);
            var downsized = Downsample2x(currentData, cw, ch, nw, nh);
            pyramid.Add((downsized, nw, nh));
            currentData = downsized;
            cw = nw;
            ch = nh;
        }

        return pyramid;
    }

    /// <summary>
    /// 2x2 block average downsampling.
    /// </summary>
    private static byte[] Downsample2x(byte[] src, int sw, int sh, int dw, int dh)
    {
        var dst = new byte[dw * dh];
        for (int y = 0; y < dh; y++)
        {
            for (int x = 0; x < dw; x++)
            {
                int sx = x * 2;
                int sy = y * 2;
                int sum = src[sy * sw + sx];
                int cnt = 1;
                // Along an odd right or bottom edge, fewer than four source pixels exist, so the
                // average is taken over the ones that do.
                if (sx + 1 < sw) { sum += src[sy * sw + sx + 1]; cnt++; }
                if (sy + 1 < sh) { sum += src[(sy + 1) * sw + sx]; cnt++; }
                if (sx + 1 < sw && sy + 1 < sh) { sum += src[(sy + 1) * sw + sx + 1]; cnt++; }
                dst[y * dw + x] = (byte)(sum / cnt);
            }
        }
        return dst;
    }

    /// <summary>
    /// Computes the mean absolute difference over the overlapping region for a (dx, dy) shift.
    /// Scaled by 1024 plus a small shift penalty.
    /// Returns long.MaxValue if the overlap region is empty.
    /// </summary>
    private static long ComputeSad(
        byte[] g1, int w1, int h1,
        byte[] g2, int w2, int h2,
        int dx, int dy)
    {
        int startX = Math.Max(0, dx);
        int startY = Math.Max(0, dy);
        // Pixel x in the first image is compared with pixel x - dx in the second. The overlap is
        // clipped so that both indices stay inside their images.
        int endX = Math.Min(w1, w2 + dx);
        int endY = Math.Min(h1, h2 + dy);

        if (startX >= endX || startY >= endY)
            return long.MaxValue;

        long sad = 0;
        long count = 0;
        for (int y = startY; y < endY; y++)
        {
            int y2 = y - dy;
            for (int x = startX; x < endX; x++)
            {
                int x2 = x - dx;
                sad += Math.Abs(g1[y * w1 + x] - g2[y2 * w2 + x2]);
                count++;
            }
        }

        if (count == 0)
            return long.MaxValue;

        // Normalize by overlap count (scaled by 1024 for precision) plus a small
        // penalty for larger shifts to break ties.
        const int ScaleFactor = 1024;
        // The difference is normalized by the overlap size, so small overlaps are not favored just
        // for having fewer pixels. For example, a total difference of 5000 over 1000 pixels gives
        // 5120, and the shift (3, -2) adds 5, favoring smaller shifts when scores are close.
        return sad * ScaleFactor / count + Math.Abs(dx) + Math.Abs(dy);
    }
}
