// Stand-in, off Windows only (tests): WinUI 3's WriteableBitmap and BitmapImage, with the members
// that the core calls. Decoding hands on to BitmapDecoder's stand-in.
using Microsoft.UI.Xaml.Media;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace Microsoft.UI.Xaml.Media.Imaging;

/// <summary>
/// A bitmap whose pixels are a BGRA buffer of 4 bytes per pixel, zeroed when created.
/// </summary>
public sealed class WriteableBitmap : ImageSource
{
	public WriteableBitmap(int pixelWidth, int pixelHeight)
	{
		PixelBuffer = new PixelBytes(new byte[pixelWidth * pixelHeight * 4]);
	}

	public IBuffer PixelBuffer { get; }

	/// <summary>Off screen there is nothing to redraw, so this does nothing.</summary>
	public void Invalidate()
	{
	}

	private sealed class PixelBytes(byte[] bytes) : IBuffer
	{
		public uint Length => (uint)bytes.Length;

		byte[] IBuffer.Bytes => bytes;
	}
}

/// <summary>
/// A display bitmap; setting its source decodes the stream, and throws where it holds no image.
/// </summary>
public sealed class BitmapImage : ImageSource
{
	public async Task SetSourceAsync(IRandomAccessStream streamSource)
	{
		await BitmapDecoder.CreateAsync(streamSource);
	}
}
