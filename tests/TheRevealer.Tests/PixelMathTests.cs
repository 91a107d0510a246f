/*
 * Calls PixelMath directly on raw 3 x 1 and 2 x 1 buffers with no offset, so each output byte can
 * be checked by hand.
 */
using TheRevealer.Services;
using static TheRevealer.Tests.TestImages;

namespace TheRevealer.Tests;

/// <summary>
/// The buffer-level views, on BGRA buffers of known values.
/// </summary>
public class PixelMathTests
{
	// Image 1 is 3 x 1, image 2 its first two pixels: one 30 levels off, one 31.
	private static readonly byte[] Image1 = [100, 100, 100, 255, 100, 100, 100, 255, 200, 120, 40, 255];
	private static readonly byte[] Image2 = [110, 110, 110, 255, 110, 110, 111, 255];

	[Fact]
	public void DifferenceCountsPixelsOverTheThresholdAndDimsWhatImage2DoesNotCover()
	{
		var output = new byte[3 * 4];

		double percentage = PixelMath.ComputeDifference(Image1, 3, 1, Image2, 2, 1, default, output, 255, 0, 0);

		// Only the pixel that is 31 levels off counts, which is one of three pixels.
		Assert.Equal(100.0 / 3, percentage, 6);
		// Where the pixels match closely enough, image 1's 100 comes out as 33.
		Assert.Equal(new byte[] { 33, 33, 33, 255 }, Pixel(output, 3, 0, 0));
		Assert.Equal(new byte[] { 0, 0, 10, 255 }, Pixel(output, 3, 1, 0));
		// Where image 2 does not reach, a quarter of image 1 remains: 200, 120, 40 become 50, 30,
		// 10.
		Assert.Equal(new byte[] { 50, 30, 10, 255 }, Pixel(output, 3, 2, 0));
	}

	[Fact]
	public void SubtractGivesTheAbsoluteDifferenceWhereBothCover()
	{
		var output = new byte[3 * 4];

		PixelMath.ComputeSubtract(Image1, 3, 1, Image2, 2, 1, default, output);

		// The pixel that image 2 does not cover becomes opaque black.
		Assert.Equal(new byte[] { 10, 10, 10, 255, 10, 10, 11, 255, 0, 0, 0, 255 }, output);
	}

	[Fact]
	public void OverlayClampsTheOpacityOfImage2()
	{
		var output = new byte[3 * 4];

		PixelMath.ComputeOverlay(Image1, 3, 1, Image2, 2, 1, default, 1.5, output);

		// An opacity of 1.5 acts as 1, so each covered pixel is image 2's own.
		Assert.Equal(new byte[] { 110, 110, 110, 255, 110, 110, 111, 255, 0, 0, 0, 255 }, output);
	}
}
