// Stand-in, off Windows only (tests): the WinRT size of a PDF page.
namespace Windows.Foundation;

/// <summary>
/// A width and a height.
/// </summary>
public readonly record struct Size(double Width, double Height);
