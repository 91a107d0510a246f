using Microsoft.UI.Xaml;

namespace TheRevealer;

/// <summary>
/// Application entry point.
/// </summary>
public partial class App : Application
{

}
