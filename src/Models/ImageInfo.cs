using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace TheRevealer.Models;

/// <summary>
/// Represents an image loaded for comparison with its pixel data and bitmap.
/// </summary>
public sealed partial class ImageInfo
{
	/// <summary>File path of the loaded image.</summary>
	public string FilePath { get; init; } = string.Empty;

	/// <summary>MIME type detected from file extension.</summary>
	public string MediaType { get; init; } = string.Empty;

	/// <summary>Image width in pixels.</summary>
	public int Width { get; init; }

	/// <summary>Image height in pixels.</summary>
	public int Height { get; init; }

	/// <summary>Decoded BGRA pixel bitmap.</summary>
	public WriteableBitmap? Bitmap { get; init; }

	/// <summary>WinUI image source bitmap.</summary>
	public BitmapImage? BitmapImage { get; init; }

	/// <summary>
	/// Copies the whole BGRA pixel buffer into a fresh array, 4 bytes per pixel in row order, so a
	/// 100x50 bitmap gives 20000 bytes; returns null when no bitmap was decoded.
	/// </summary>
	public byte[]? GetPixels()
	{
		if (Bitmap == null)
			return null;
		var buffer = Bitmap.PixelBuffer;
		var pixels = new byte[buffer.Length];
		using (var stream = buffer.AsStream())
		{
			// A single Read may return fewer bytes than asked, so keep reading until the whole
			// buffer is filled.
			int read = 0;
			while (read < buffer.Length)
				read += stream.Read(pixels, read, (int)buffer.Length - read);
		}
		return pixels;
	}

	/// <summary>
	/// Detects MIME type from file extension.
	/// </summary>
	public static string DetectMediaType(string filepath)
	{
		// Matching ignores case, so ".PNG" and ".png" map alike; an unknown or missing extension
		// falls through to the generic binary type.
		string ext = Path.GetExtension(filepath).ToLowerInvariant();
		return ext switch
		{
			".png" => "image/png",
			".jpg" or ".jpeg" => "image/jpeg",
			".bmp" => "image/bmp",
			".gif" => "image/gif",
			".tiff" or ".tif" => "image/tiff",
			".webp" => "image/webp",
			".svg" => "image/svg+xml",
			_ => "application/octet-stream",
		};
	}
}
