// Stand-in, off Windows only (tests): the WinRT stream and buffer types that the core calls,
// each over a .NET stream or byte array.
namespace Windows.Storage.Streams;

/// <summary>
/// A buffer of bytes, such as a bitmap's pixels.
/// </summary>
public interface IBuffer
{
	uint Length { get; }

	/// <summary>Stand-in only: the bytes themselves, which AsStream reads and writes.</summary>
	internal byte[] Bytes { get; }
}

/// <summary>
/// A seekable stream of bytes.
/// </summary>
public interface IRandomAccessStream : IDisposable
{
	void Seek(ulong position);

	/// <summary>Stand-in only: the .NET stream behind it, read and written at its position.</summary>
	internal Stream Content { get; }
}

/// <summary>
/// A stream held in memory.
/// </summary>
public sealed class InMemoryRandomAccessStream : IRandomAccessStream
{
	private readonly Stream _content;

	public InMemoryRandomAccessStream() : this(new MemoryStream())
	{
	}

	/// <summary>Stand-in only: a stream over bytes already read, such as a file's.</summary>
	internal InMemoryRandomAccessStream(Stream content)
	{
		_content = content;
	}

	Stream IRandomAccessStream.Content => _content;

	public void Seek(ulong position) => _content.Position = (long)position;

	public void Dispose() => _content.Dispose();
}
