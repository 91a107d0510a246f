using SkiaSharp;
using TheRevealer.Services;

namespace TheRevealer.Tests;

public class DocumentLoaderTests
{
	[Fact]
	public async Task OpeningAPngGivesItsSizeMediaTypeAndBgraPixels()
	{
		var colors = new[] { new SKColor(255, 0, 0), new SKColor(0, 255, 0), new SKColor(0, 0, 255), new SKColor(10, 20, 30) };
		string path = TestImages.WritePng(2, 2, (x, y) => colors[y * 2 + x]);

		using var doc = await DocumentLoader.OpenAsync(path);
		var image = await doc!.LoadPageAsync(0);

		Assert.Equal(1, doc.PageCount);
		Assert.Equal((2, 2), (image!.Width, image.Height));
		Assert.Equal(path, image.FilePath);
		Assert.Equal("image/png", image.MediaType);
		Assert.Equal(new byte[] { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 30, 20, 10, 255 }, image.GetPixels());
	}
}
