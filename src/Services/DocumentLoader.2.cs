using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Data.Pdf;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using TheRevealer.Models;

namespace TheRevealer.Services;

/// <summary>
/// Holds one opened file, either a PDF or a single raster image, and produces a bitmap for each
/// page on demand.
/// </summary>
public sealed class DocumentLoader : IDisposable
{
    private PdfDocument? _pdfDoc;
    private string _filepath = string.Empty;
    private int _totalPages = 1;

    private DocumentLoader()
    {
    }

    public int PageCount => _totalPages;
    public string FilePath => _filepath;
    public bool IsPdf => _pdfDoc != null;

    /// <summary>
    /// Returns null when the file cannot be opened or a PDF has no pages. An oversized raster file
    /// throws IOException instead, because the size check runs before the try block.
    /// </summary>
    public static async Task<DocumentLoader?> OpenAsync(string filepath)
    {
        var loader = new DocumentLoader { _filepath = filepath };
        var ext = Path.GetExtension(filepath).ToLowerInvariant();
        if (ext == ".pdf")
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(filepath);
                loader._pdfDoc = await PdfDocument.LoadFromFileAsync(file);
                loader._totalPages = (int)loader._pdfDoc.PageCount;
                return loader._totalPages > 0 ? loader : null;
            }
            catch
            {
                return null;
            }
        }

        ValidateRasterFileSize(filepath);
        FileStream? stream = null;
        try
        {
            stream = File.OpenRead(filepath);
            // Decoding the header confirms the file is a readable image. No pixels are read here,
            // and the stream is closed again in finally.
            var decoder = await BitmapDecoder.CreateAsync(stream.AsRandomAccessStream());
            loader._totalPages = 1;
            return loader;
        }
        catch
        {
            return null;
        }
        finally
        {
            stream?.Dispose();
        }
    }

    public async Task<ImageInfo?> LoadPageAsync(int pageIndex)
    {
        // An out-of-range index returns null rather than throwing. After Dispose every index is
        // out of range, because the page count is 0.
        if (pageIndex < 0 || pageIndex >= _totalPages) return null;

        if (_pdfDoc != null)
            return await LoadPdfPageAsync(pageIndex);
        else
            return await LoadRasterAsync();
    }

    private async Task<ImageInfo?> LoadPdfPageAsync(int pageIndex)
    {
        try
        {
            using var page = _pdfDoc!.GetPage((uint)pageIndex);
            using var stream = new InMemoryRandomAccessStream();
            // PDF sizes are in points (72 per inch), so the factor 150/72 renders at 150 DPI. For
            // example, a 612 x 792 point page becomes 1275 x 1650 pixels.
            var opts = new PdfPageRenderOptions
            {
                DestinationWidth = (uint)(page.Size.Width * 150 / 72.0),
                DestinationHeight = (uint)(page.Size.Height * 150 / 72.0),
            };
            await page.RenderToStreamAsync(stream, opts);
            await stream.FlushAsync();
            // The render leaves the position at the end, so the stream is rewound before the
            // decoder reads it.
            stream.Seek(0);

            var decoder = await BitmapDecoder.CreateAsync(stream);
            // Bgra8 with premultiplied alpha matches the pixel layout of WriteableBitmap, so the
            // buffer can be copied without conversion.
            using var softwareBitmap = await decoder.GetSoftwareBitmapAsync(
                BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

            var wb = new WriteableBitmap((int)decoder.PixelWidth, (int)decoder.PixelHeight);
            softwareBitmap.CopyToBuffer(wb.PixelBuffer);

            return new ImageInfo
            {
                Bitmap = wb,
                FilePath = _filepath,
                Width = (int)decoder.PixelWidth,
                Height = (int)decoder.PixelHeight,
                TotalPages = _totalPages,
                CurrentPage = pageIndex,
                Rendered = true,
            };
        }
        catch
        {
            return null;
        }
    }

    private async Task<ImageInfo?> LoadRasterAsync()
    {
        try
        {
            // The size is checked again on every load, since the file on disk may have changed
            // after OpenAsync. Here the IOException is caught and becomes null.
            ValidateRasterFileSize(_filepath);

            using var stream = File.OpenRead(_filepath);
            var decoder = await BitmapDecoder.CreateAsync(stream.AsRandomAccessStream());
            using var softwareBitmap = await decoder.GetSoftwareBitmapAsync(
                BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

            var wb = new WriteableBitmap((int)decoder.PixelWidth, (int)decoder.PixelHeight);
            softwareBitmap.CopyToBuffer(wb.PixelBuffer);

            return new ImageInfo
            {
                Bitmap = wb,
                BitmapImage = new BitmapImage(new Uri(_filepath)),
                FilePath = _filepath,
                Width = (int)decoder.PixelWidth,
                Height = (int)decoder.PixelHeight,
                TotalPages = 1,
                CurrentPage = 0,
                Rendered = false,
            };
        }
        catch
        {
            return null;
        }
    }

    // Maximum allowed file size for raster image loading (256 MB).
    // Prevents OOM on extremely large files.
    private const long MaxRasterFileSizeBytes = 256 * 1024 * 1024;

    private static void ValidateRasterFileSize(string filepath)
    {
        var info = new FileInfo(filepath);
        if (info.Length > MaxRasterFileSizeBytes)
        {
            // Sizes are reported in whole megabytes, rounded down, so a 300.9 MB file is shown as
            // 300 MB.
            throw new IOException(
                $"File is too large ({info.Length / (1024 * 1024)} MB). " +
                $"Maximum supported raster image size is {MaxRasterFileSizeBytes / (1024 * 1024)} MB.");
        }
    }

    public void Dispose()
    {
        // Only the reference is dropped, and the page count becomes 0 so later page loads return
        // null.
        _pdfDoc = null;
        _totalPages = 0;
    }
}
