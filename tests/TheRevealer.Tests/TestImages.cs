using SkiaSharp;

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

	public static string NewPath(string name)
	{
		string dir = Path.Combine(Path.GetTempPath(), "TheRevealer.Tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, name);
	}
}
