namespace TheRevealer.Services;

/// <summary>
/// Holds one opened file, either a PDF or a single raster image, and produces a bitmap for each
/// page on demand.
/// </summary>
public sealed partial class DocumentLoader
{
	public string FilePath => _filepath!;
	public bool IsPdf => _pdfDoc != null;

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
}
