/*
 * Opens an image or PDF file once and then produces ImageInfo pages from it on demand. OpenAsync
 * checks the file and, for PDFs, keeps the parsed document. LoadPageAsync then routes to the
 * raster path, which allows page 0 only, or to the PDF render path. Both paths decode through
 * DecodeScaledAsync into a BGRA WriteableBitmap capped at _maxDim per side, and both also load a
 * BitmapImage from the same stream for display.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Data.Pdf;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using TheRevealer.Models;

namespace TheRevealer.Services;

/// <summary>
/// Loads document pages for a file: single files yield one page,
/// PDFs yield one per page.
/// </summary>
public sealed partial class DocumentLoader : IDisposable
{
	/// <summary>
	/// _pdfDoc is null for raster files, which is how PageCount and LoadPageAsync tell the two
	/// kinds apart.
	/// </summary>
	private readonly string? _filepath;
	private readonly PdfDocument? _pdfDoc;
	/// <summary>
	/// Largest width or height, in pixels, of a decoded bitmap; int.MaxValue turns scaling off.
	/// </summary>
	private readonly int _maxDim;
	private bool _disposed;

	private DocumentLoader(string filepath, int maxDim, PdfDocument? pdfDoc)
	{
		_filepath = filepath;
		_maxDim = maxDim;
		_pdfDoc = pdfDoc;
	}

	/// <summary>
	/// Returns null for any failure to open or decode, so callers only check for null. Non-PDF
	/// files are size-checked and decoded once here just to reject oversized or unreadable images
	/// early.
	/// </summary>
	public static async Task<DocumentLoader?> OpenAsync(string filepath, int maxDim = 4096)
	{
		try
		{
			string ext = Path.GetExtension(filepath).ToLowerInvariant();
			if (ext == ".pdf")
			{
				var pdfFile = await StorageFile.GetFileFromPathAsync(filepath);
				var pdfDoc = await PdfDocument.LoadFromFileAsync(pdfFile);
				return new DocumentLoader(filepath, maxDim, pdfDoc);
			}
			else
			{
				ValidateRasterFileSize(filepath);
				var file = await StorageFile.GetFileFromPathAsync(filepath);
				using var stream = await file.OpenAsync(FileAccessMode.Read);
				var bitmap = new BitmapImage();
				await bitmap.SetSourceAsync(stream);
				return new DocumentLoader(filepath, maxDim, null);
			}
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Raster files always report one page.
	/// </summary>
	public int PageCount => _pdfDoc != null ? (int)_pdfDoc.PageCount : 1;

	public async Task<ImageInfo?> LoadPageAsync(int pageIndex)
	{
		// After Dispose, every page request returns null.
		if (_disposed) return null;

		if (_pdfDoc != null)
		{
			if (pageIndex < 0 || pageIndex >= _pdfDoc.PageCount)
				return null;
			return await LoadPdfPage(pageIndex);
		}
		else
		{
			if (pageIndex != 0)
				return null;
			return await LoadRegularFile();
		}
	}

	private async Task<ImageInfo?> LoadRegularFile()
	{
		var file = await StorageFile.GetFileFromPathAsync(_filepath!);
		using var stream = await file.OpenAsync(FileAccessMode.Read);

		// The decoded bitmap and its size are scaled, while the BitmapImage built next comes from
		// the unscaled stream. Width and Height therefore describe the pixel buffer, not the
		// display source.
		var (wb, tw, th) = await DecodeScaledAsync(stream);

		// Decoding moves the stream position, so the stream is rewound before the second read.
		stream.Seek(0);
		var bmp2 = new BitmapImage();
		await bmp2.SetSourceAsync(stream);

		return new ImageInfo
		{
			FilePath = _filepath!,
			MediaType = ImageInfo.DetectMediaType(_filepath!),
			Width = tw,
			Height = th,
			Bitmap = wb,
			BitmapImage = bmp2,
		};
	}

	private async Task<(WriteableBitmap bitmap, int width, int height)> DecodeScaledAsync(IRandomAccessStream stream)
	{
		var decoder = await BitmapDecoder.CreateAsync(stream);

		var width = (int)decoder.PixelWidth;
		var height = (int)decoder.PixelHeight;
		// Shrinks to fit both limits while keeping the aspect ratio. For 8000x6000 with a limit of
		// 4096, min(0.512, 0.683) gives 0.512 and a 4096x3072 bitmap; images within the limit keep
		// scale 1.
		double scale = _maxDim != int.MaxValue && (width > _maxDim || height > _maxDim)
			? Math.Min((double)_maxDim / width, (double)_maxDim / height)
			: 1.0;
		// Max(1, ...) keeps very thin images at least one pixel in each direction.
		int tw = Math.Max(1, (int)Math.Round(width * scale));
		int th = Math.Max(1, (int)Math.Round(height * scale));

		var transform = new BitmapTransform
		{
			ScaledWidth = (uint)tw,
			ScaledHeight = (uint)th,
			InterpolationMode = BitmapInterpolationMode.Fant,
		};
		// Premultiplied BGRA8 matches the WriteableBitmap pixel buffer layout. EXIF orientation is
		// ignored, so the data keeps the decoder's PixelWidth and PixelHeight.
		var pixelData = await decoder.GetPixelDataAsync(
			BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
			transform, ExifOrientationMode.IgnoreExifOrientation,
			ColorManagementMode.ColorManageToSRgb);

		var wb = new WriteableBitmap(tw, th);
		var bytes = pixelData.DetachPixelData();
		using (var dest = wb.PixelBuffer.AsStream())
		{
			// Copies at most tw*th*4 bytes, so the write stays within the bitmap's buffer.
			dest.Write(bytes, 0, Math.Min(bytes.Length, tw * th * 4));
		}

		return (wb, tw, th);
	}

	private async Task<ImageInfo?> LoadPdfPage(int pageIndex)
	{
		// Evaluates to 3.0, so a page renders at three times its reported size: 612x792 becomes
		// 1836x2376 before DecodeScaledAsync applies the cap.
		double scale = Math.Min(3.0, 4096.0 / 1024.0);
		using var page = _pdfDoc!.GetPage((uint)pageIndex);
		var options = new PdfPageRenderOptions
		{
			DestinationWidth = (uint)Math.Max(1, Math.Round(page.Size.Width * scale)),
			DestinationHeight = (uint)Math.Max(1, Math.Round(page.Size.Height * scale)),
		};

		using var rendered = new InMemoryRandomAccessStream();
		await page.RenderToStreamAsync(rendered, options);

		// Rendering leaves the stream at its end, so it is rewound before each of the two decodes.
		rendered.Seek(0);
		var (wb, width, height) = await DecodeScaledAsync(rendered);

		rendered.Seek(0);
		var bmp2 = new BitmapImage();
		await bmp2.SetSourceAsync(rendered);

		return new ImageInfo
		{
			FilePath = $"{_filepath} [page {pageIndex + 1}/{_pdfDoc.PageCount}]",
			MediaType = "application/pdf",
			Width = width,
			Height = height,
			Bitmap = wb,
			BitmapImage = bmp2,
			TotalPages = (int)_pdfDoc.PageCount,
			CurrentPage = pageIndex,
			Rendered = true,
		};
	}

	public void Dispose()
	{
		if (_disposed) return;
		// Disposal only sets the flag that LoadPageAsync checks.
		_disposed = true;
	}
}
