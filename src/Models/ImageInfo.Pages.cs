namespace TheRevealer.Models;

/// <summary>
/// Represents a loaded image (or PDF page) with its rendered WinUI WriteableBitmap.
/// </summary>
public sealed partial class ImageInfo
{
	public int TotalPages { get; set; } = 1;
	public int CurrentPage { get; set; }

	/// <summary>
	/// Set elsewhere; nothing here reads it.
	/// </summary>
	public bool Rendered { get; set; }
}
