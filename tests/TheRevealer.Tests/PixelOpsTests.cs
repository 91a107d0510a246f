/*
 * Writes small PNGs, loads them through DocumentLoader, runs each PixelOps view and reads single
 * BGRA pixels back out of the returned bitmap. The checks cover the output size and how each view
 * treats pixels that one image, or neither image, covers. They also check how an AlignmentOffset
 * moves image 2 over image 1.
 */
using SkiaSharp;
using TheRevealer.Models;
using TheRevealer.Services;
using static TheRevealer.Tests.TestImages;

namespace TheRevealer.Tests;

/// <summary>
/// The overlay, difference and subtract views, on images loaded as MainWindow loads them.
/// </summary>
public class PixelOpsTests
{
	/// <summary>
	/// Wrapping the bitmap in an ImageInfo lets GetPixels read out its bytes.
	/// </summary>
	private static byte[] PixelsOf(Microsoft.UI.Xaml.Media.Imaging.WriteableBitmap bitmap) =>
		new ImageInfo { Bitmap = bitmap }.GetPixels()!;

	[Fact]
	public async Task OverlayCoversTheLargerImageAndWeightsImage1ByTheOpacity()
	{
		var image1 = await LoadPngAsync(4, 2, (_, _) => new SKColor(200, 100, 0));
		var image2 = await LoadPngAsync(2, 4, (_, _) => new SKColor(0, 20, 40));

		var quarter = PixelsOf(PixelOps.ComputeOverlay(image1, image2, default, 0.25));
		var full = PixelsOf(PixelOps.ComputeOverlay(image1, image2, default, 1.0));

		// The output spans the larger width and the larger height, giving 4 x 4.
		Assert.Equal(4 * 4 * 4, quarter.Length);
		// Image 1 weighs 0.25 and image 2 weighs 0.75: red is 200 x 0.25 = 50, green is 100 x 0.25
		// + 20 x 0.75 = 40, and blue is 40 x 0.75 = 30.
		Assert.Equal(new byte[] { 30, 40, 50, 255 }, Pixel(quarter, 4, 0, 0));
		Assert.Equal(new byte[] { 0, 100, 200, 255 }, Pixel(full, 4, 1, 1));
		Assert.Equal(new byte[] { 0, 100, 200, 255 }, Pixel(quarter, 4, 3, 0));
		Assert.Equal(new byte[] { 40, 20, 0, 255 }, Pixel(quarter, 4, 0, 3));
		// Pixel (3, 3) lies outside both images and stays fully transparent.
		Assert.Equal(new byte[] { 0, 0, 0, 0 }, Pixel(quarter, 4, 3, 3));
	}

	[Fact]
	public async Task DifferenceHighlightsWhatDiffersAndCountsOverTheWholeBitmap()
	{
		var image1 = await LoadPngAsync(100, 100, (_, _) => new SKColor(90, 60, 30));
		var image2 = await LoadPngAsync(100, 50, (_, _) => new SKColor(90, 60, 30));

		var (bitmap, percentage) = PixelOps.ComputeDifference(image1, image2, default, 0, 255, 0);
		var pixels = PixelsOf(bitmap);

		// Rows 50 to 99 have no image 2 pixel, so they count as differing and take the colour
		// passed in, which makes half the bitmap count.
		Assert.Equal(50.0, percentage);
		Assert.Equal(new byte[] { 158, 158, 158, 255 }, Pixel(pixels, 100, 10, 10));
		Assert.Equal(new byte[] { 0, 255, 0, 255 }, Pixel(pixels, 100, 10, 60));
	}

	[Fact]
	public async Task DifferenceCountsASingleLevelChange()
	{
		var image1 = await LoadPngAsync(2, 1, (_, _) => new SKColor(90, 60, 30));
		var image2 = await LoadPngAsync(2, 1, (x, _) => new SKColor(90, 60, (byte)(30 + x)));

		var (bitmap, percentage) = PixelOps.ComputeDifference(image1, image2, default);

		Assert.Equal(50.0, percentage);
		// With the default arguments, a change of one level in blue counts and shows as red.
		Assert.Equal(new byte[] { 0, 0, 255, 255 }, Pixel(PixelsOf(bitmap), 2, 1, 0));
	}

	[Fact]
	public async Task SubtractDividesImage1ByItsAverageWithInvertedImage2()
	{
		// Red 100 against inverted 155 averages 127: 100 * 255 / 127 = 200. Green 0 against
		// inverted 0 averages 0: full. Blue 100 against inverted 55 averages 77: capped at 255.
		var image1 = await LoadPngAsync(2, 1, (_, _) => new SKColor(100, 0, 100));
		var image2 = await LoadPngAsync(1, 1, (_, _) => new SKColor(100, 255, 200));

		var pixels = PixelsOf(PixelOps.ComputeSubtract(image1, image2, default));

		Assert.Equal(new byte[] { 255, 255, 200, 255 }, Pixel(pixels, 2, 0, 0));
		// Image 2 does not reach this pixel, so image 1's pixel passes through unchanged.
		Assert.Equal(new byte[] { 100, 0, 100, 255 }, Pixel(pixels, 2, 1, 0));
	}

	[Fact]
	public async Task AnOffsetShiftsImage2InEveryView()
	{
		// Image 2 is image 1's pixel (1, 1) alone, so the offset (1, 1) lays it on that pixel.
		static SKColor Grey(int x, int y) => new((byte)(100 - 20 * (x + 2 * y)), (byte)(100 - 20 * (x + 2 * y)), (byte)(100 - 20 * (x + 2 * y)));
		var image1 = await LoadPngAsync(2, 2, Grey);
		var image2 = await LoadPngAsync(1, 1, (_, _) => Grey(1, 1));
		var offset = new AlignmentOffset(1, 1);

		var overlay = PixelsOf(PixelOps.ComputeOverlay(image1, image2, offset, 0.0));
		var (difference, percentage) = PixelOps.ComputeDifference(image1, image2, offset);
		var subtract = PixelsOf(PixelOps.ComputeSubtract(image1, image2, offset));

		Assert.Equal(new byte[] { 100, 100, 100, 255 }, Pixel(overlay, 2, 0, 0));
		// Grey gives 100, 80, 60 and 40 for the four pixels; only (1, 1) is covered and it
		// matches, so the other three count, giving 75 percent.
		Assert.Equal(75.0, percentage);
		Assert.Equal(new byte[] { 148, 148, 148, 255 }, Pixel(PixelsOf(difference), 2, 1, 1));
		Assert.Equal(new byte[] { 100, 100, 100, 255 }, Pixel(subtract, 2, 0, 0));
		// At (1, 1), 40 against the inverted 215 averages 127, and 40 x 255 / 127 comes to 80.
		Assert.Equal(new byte[] { 80, 80, 80, 255 }, Pixel(subtract, 2, 1, 1));
	}
}
