using SkiaSharp;
using TheRevealer.Models;
using TheRevealer.Services;

namespace TheRevealer.Tests;

/// <summary>
/// Writes the files that the tests open into a fresh temporary folder.
/// </summary>
internal static class TestImages
{
	/// <summary>
	/// Writes an opaque PNG whose pixel (x, y) has the colour that <paramref name="color"/> gives.
	/// </summary>
	public static string WritePng(int width, int height, Func<int, int, SKColor> color, string name = "image.png")
	{
		using var bitmap = new SKBitmap(width, height);
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
				bitmap.SetPixel(x, y, color(x, y));
		string path = NewPath(name);
		using var file = File.Create(path);
		bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
		return path;
	}

	/// <summary>
	/// Writes a PNG and loads its one page as MainWindow does.
	/// </summary>
	public static async Task<ImageInfo> LoadPngAsync(int width, int height, Func<int, int, SKColor> color)
	{
		using var doc = await DocumentLoader.OpenAsync(WritePng(width, height, color));
		return (await doc!.LoadPageAsync(0))!;
	}

	/// <summary>
	/// Writes a PDF with one page of each size, in points.
	/// </summary>
	public static string WritePdf(params (float Width, float Height)[] pages)
	{
		string path = NewPath("document.pdf");
		using var file = File.Create(path);
		using var document = SKDocument.CreatePdf(file);
		foreach (var (width, height) in pages)
		{
			document.BeginPage(width, height).Clear(SKColors.SteelBlue);
			document.EndPage();
		}
		document.Close();
		return path;
	}

	public static string NewPath(string name)
	{
		string dir = Path.Combine(Path.GetTempPath(), "TheRevealer.Tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, name);
	}

	/// <summary>
	/// The BGRA bytes of pixel (x, y) of a <paramref name="width"/>-wide buffer.
	/// </summary>
	public static byte[] Pixel(byte[] pixels, int width, int x, int y) => pixels[((y * width + x) * 4)..((y * width + x) * 4 + 4)];
}
