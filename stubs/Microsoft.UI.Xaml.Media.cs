// Stand-in, off Windows only (tests): WinUI 3's ImageSource, as the base class of the bitmaps.
namespace Microsoft.UI.Xaml.Media;

/// <summary>
/// Base class of everything an Image control can show.
/// </summary>
public class ImageSource
{
}
