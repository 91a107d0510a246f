/*
 * Each test writes a file into its own temporary folder, opens it with DocumentLoader.OpenAsync
 * and reads pages by zero-based index through LoadPageAsync. The tests pin down what the loader
 * returns: a raster file gives one page of BGRA pixels and a PDF gives one page per PDF page.
 * Unreadable, oversized or disposed input, or a page index out of range, comes back as null rather
 * than as an exception.
 */
using SkiaSharp;
using TheRevealer.Models;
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
		// Rows run top to bottom with 4 bytes per pixel in B, G, R, A order, so red (255, 0, 0)
		// reads 0, 0, 255, 255 and (10, 20, 30) reads 30, 20, 10, 255.
		Assert.Equal(new byte[] { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 30, 20, 10, 255 }, image.GetPixels());
	}

	[Fact]
	public async Task APdfGivesEachPageAtThreeTimesItsSizeScaledDownToMaxDim()
	{
		string path = TestImages.WritePdf((200, 100), (100, 300));

		using var doc = await DocumentLoader.OpenAsync(path, maxDim: 600);
		var first = await doc!.LoadPageAsync(0);
		var second = await doc.LoadPageAsync(1);

		Assert.Equal(2, doc.PageCount);
		// At three times the point size, 200 x 100 becomes 600 x 300, which already fits within
		// 600, while 100 x 300 becomes 300 x 900 and is scaled by 600/900 to 200 x 600.
		Assert.Equal((600, 300), (first!.Width, first.Height));
		Assert.Equal((200, 600), (second!.Width, second.Height));
		Assert.EndsWith("document.pdf [page 1/2]", first.FilePath);
		Assert.EndsWith("document.pdf [page 2/2]", second.FilePath);
		Assert.Equal("application/pdf", second.MediaType);
		// CurrentPage counts from 0, while the page label in FilePath counts from 1.
		Assert.Equal((2, 0, true), (first.TotalPages, first.CurrentPage, first.Rendered));
		Assert.Equal((2, 1, true), (second.TotalPages, second.CurrentPage, second.Rendered));
		Assert.Null(await doc.LoadPageAsync(2));
		Assert.Null(await doc.LoadPageAsync(-1));
	}

	[Theory]
	[InlineData("not-an-image.png")]
	[InlineData("not-a-document.pdf")]
	public async Task AFileThatCannotBeReadGivesNull(string name)
	{
		string path = TestImages.NewPath(name);
		File.WriteAllText(path, "plain text");

		Assert.Null(await DocumentLoader.OpenAsync(path));
	}

	[Fact]
	public async Task ARasterFileOverTheSizeLimitGivesNull()
	{
		string path = TestImages.WritePng(1, 1, (_, _) => SKColors.White);
		using (var file = File.OpenWrite(path))
			file.SetLength(256L * 1024 * 1024 + 1);

		Assert.Null(await DocumentLoader.OpenAsync(path));
	}

	[Fact]
	public async Task AnImageLargerThanMaxDimIsScaledDownKeepingItsAspect()
	{
		string path = TestImages.WritePng(80, 20, (_, _) => SKColors.White);

		using var doc = await DocumentLoader.OpenAsync(path, maxDim: 40);
		var image = await doc!.LoadPageAsync(0);

		Assert.Equal((40, 10), (image!.Width, image.Height));
		Assert.Equal(40 * 10 * 4, image.GetPixels()!.Length);
	}

	[Fact]
	public async Task ADisposedLoaderGivesNoPage()
	{
		var doc = await DocumentLoader.OpenAsync(TestImages.WritePng(1, 1, (_, _) => SKColors.White));
		doc!.Dispose();

		Assert.Null(await doc.LoadPageAsync(0));
	}

	[Theory]
	[InlineData("photo.JPEG", "image/jpeg")]
	[InlineData("scan.Tif", "image/tiff")]
	[InlineData("notes.txt", "application/octet-stream")]
	[InlineData("no-extension", "application/octet-stream")]
	public void DetectMediaTypeMapsTheExtensionIgnoringCase(string path, string mediaType)
	{
		// Only the extension decides, in any letter case; an unknown or missing extension falls
		// back to application/octet-stream.
		Assert.Equal(mediaType, ImageInfo.DetectMediaType(path));
	}
}
