// Stand-in, off Windows only (tests): the WinRT PDF document, handing on to PDFtoImage (PDFium).
using PDFtoImage;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Data.Pdf;

/// <summary>
/// The size in pixels that a page is rendered at.
/// </summary>
public sealed class PdfPageRenderOptions
{
	public uint DestinationWidth { get; set; }
	public uint DestinationHeight { get; set; }
}

/// <summary>
/// A PDF file, read whole; throws when loaded from a file that is no PDF.
/// </summary>
public sealed class PdfDocument
{
	private readonly byte[] _pdf;

	private PdfDocument(byte[] pdf)
	{
		_pdf = pdf;
		PageCount = (uint)Conversion.GetPageCount(pdf);
	}

	public uint PageCount { get; }

	public static async Task<PdfDocument> LoadFromFileAsync(StorageFile file) =>
		new PdfDocument(await File.ReadAllBytesAsync(file.Path));

	public PdfPage GetPage(uint pageIndex) => new(_pdf, (int)pageIndex);
}

/// <summary>
/// One page of a PDF; its size is in points.
/// </summary>
public sealed class PdfPage : IDisposable
{
	private readonly byte[] _pdf;
	private readonly int _index;

	internal PdfPage(byte[] pdf, int index)
	{
		_pdf = pdf;
		_index = index;
		var size = Conversion.GetPageSize(pdf, index);
		Size = new Size(size.Width, size.Height);
	}

	public Size Size { get; }

	/// <summary>
	/// Writes the page as a PNG of the requested size at the stream's position.
	/// </summary>
	public Task RenderToStreamAsync(IRandomAccessStream outputStream, PdfPageRenderOptions options)
	{
		using var image = Conversion.ToImage(_pdf, _index, options: new RenderOptions(
			Width: (int)options.DestinationWidth, Height: (int)options.DestinationHeight));
		image.Encode(outputStream.Content, SKEncodedImageFormat.Png, 100);
		return Task.CompletedTask;
	}

	public void Dispose()
	{
	}
}
