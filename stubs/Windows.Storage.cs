// Stand-in, off Windows only (tests): a file on disk, opened as a stream of its bytes.
using Windows.Storage.Streams;

namespace Windows.Storage;

/// <summary>
/// How a file is opened.
/// </summary>
public enum FileAccessMode
{
	Read,
}

/// <summary>
/// A file named by its full path.
/// </summary>
public sealed class StorageFile
{
	private StorageFile(string path)
	{
		Path = path;
	}

	public string Path { get; }

	/// <summary>
	/// Throws FileNotFoundException where no file stands at the path.
	/// </summary>
	public static Task<StorageFile> GetFileFromPathAsync(string path) => File.Exists(path)
		? Task.FromResult(new StorageFile(path))
		: throw new FileNotFoundException("The file was not found.", path);

	public async Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) =>
		new InMemoryRandomAccessStream(new MemoryStream(await File.ReadAllBytesAsync(Path)));
}
