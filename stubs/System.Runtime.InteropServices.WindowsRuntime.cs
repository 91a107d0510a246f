// Stand-in, off Windows only (tests): the extension that opens a WinRT buffer as a .NET stream.
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime;

/// <summary>
/// Opens buffers as streams.
/// </summary>
public static class WindowsRuntimeBufferExtensions
{
	/// <summary>
	/// A fixed-size stream over the buffer's own bytes, so writes change the buffer.
	/// </summary>
	public static Stream AsStream(this IBuffer source) => new MemoryStream(source.Bytes, writable: true);
}
