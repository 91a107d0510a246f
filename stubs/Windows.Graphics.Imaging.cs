// Stand-in, off Windows only (tests): the WinRT image decoder, handing on to SkiaSharp. It gives
// BGRA premultiplied pixels scaled to the transform's size; colour management and EXIF
// orientation are not applied.
using SkiaSharp;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging;

public enum BitmapPixelFormat
{
	Bgra8,
}

public enum BitmapAlphaMode
{
	Premultiplied,
}

public enum BitmapInterpolationMode
{
	Fant,
}

public enum ExifOrientationMode
{
	IgnoreExifOrientation,
}

public enum ColorManagementMode
{
	ColorManageToSRgb,
}

/// <summary>
/// The size that decoded pixels are scaled to.
/// </summary>
public sealed class BitmapTransform
{
	public uint ScaledWidth { get; set; }
	public uint ScaledHeight { get; set; }
	public BitmapInterpolationMode InterpolationMode { get; set; }
}

/// <summary>
/// Decoded pixels, handed over once.
/// </summary>
public sealed class PixelDataProvider
{
	private readonly byte[] _pixels;

	internal PixelDataProvider(byte[] pixels)
	{
		_pixels = pixels;
	}

	public byte[] DetachPixelData() => _pixels;
}

/// <summary>
/// Decodes an image from the stream's position on.
/// </summary>
public sealed class BitmapDecoder
{
	private readonly SKBitmap _bitmap;

	private BitmapDecoder(SKBitmap bitmap)
	{
		_bitmap = bitmap;
	}

	public uint PixelWidth => (uint)_bitmap.Width;
	public uint PixelHeight => (uint)_bitmap.Height;

	/// <summary>
	/// Throws InvalidDataException where the stream holds no image that can be decoded.
	/// </summary>
	public static async Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
	{
		// SkiaSharp closes a stream that it decodes from, so it decodes a copy of the bytes.
		using var bytes = new MemoryStream();
		await stream.Content.CopyToAsync(bytes);
		return new BitmapDecoder(SKBitmap.Decode(bytes.ToArray())
			?? throw new InvalidDataException("The stream holds no image that can be decoded."));
	}

	public Task<PixelDataProvider> GetPixelDataAsync(
		BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, BitmapTransform transform,
		ExifOrientationMode exifOrientationMode, ColorManagementMode colorManagementMode)
	{
		using var scaled = new SKBitmap(new SKImageInfo(
			(int)transform.ScaledWidth, (int)transform.ScaledHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
		_bitmap.ScalePixels(scaled, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
		return Task.FromResult(new PixelDataProvider(scaled.Bytes));
	}
}
