using SkiaSharp;
using TheRevealer.Services;
using static TheRevealer.Tests.TestImages;

namespace TheRevealer.Tests;

public class ImageAlignerTests
{
	/// <summary>
	/// Blocks of 8 x 8 pixels, each of its own grey, so every shift but the right one differs.
	/// </summary>
	private static SKColor Blocks(int x, int y)
	{
		byte grey = (byte)(((x >> 3) * 73856093 ^ (y >> 3) * 19349663) >> 4);
		return new SKColor(grey, grey, grey);
	}

	[Fact]
	public async Task AutoAlignFindsTheShiftOfACopy()
	{
		var image1 = await LoadPngAsync(128, 96, Blocks);
		var image2 = await LoadPngAsync(120, 90, (x, y) => Blocks(x + 13, y - 6));

		var offset = ImageAligner.Compute(image1.GetPixels()!, image1.Width, image1.Height,
			image2.GetPixels()!, image2.Width, image2.Height, 64);

		Assert.Equal(new AlignmentOffset(13, -6), offset);
	}

	[Fact]
	public void EmptyOrShortBuffersGiveNoShift()
	{
		var pixels = new byte[4 * 4 * 4];

		Assert.Equal(default, ImageAligner.Compute([], 0, 0, pixels, 4, 4));
		Assert.Equal(default, ImageAligner.Compute(pixels, 4, 4, new byte[4 * 4 * 4 - 1], 4, 4));
	}

	[Fact]
	public void GrayscaleWeighsRedGreenAndBlueAndRejectsAShortBuffer()
	{
		// BGRA: pure blue, pure green, pure red, white.
		byte[] pixels = [255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 255];

		Assert.Equal(new byte[] { 29, 149, 76, 255 }, ImageAligner.ToGrayscale(pixels, 2, 2));
		Assert.Throws<ArgumentException>(() => ImageAligner.ToGrayscale(pixels, 3, 2));
	}
}
