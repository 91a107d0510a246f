using Microsoft.UI.Xaml;

namespace TheRevealer;

/// <summary>
/// Application entry point.
/// </summary>
public partial class App : Application
{
	public App()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Opens the main window; two file paths after the program's name are loaded for comparison.
	/// </summary>
	protected override async void OnLaunched(LaunchActivatedEventArgs args)
	{
		var window = new MainWindow();
		window.Activate();

		string[] commandLine = Environment.GetCommandLineArgs();
		if (commandLine.Length >= 3)
			await window.LoadFilesAsync(commandLine[1], commandLine[2]);
	}
}
