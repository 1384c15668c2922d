using FendeVel.Managers;
using System.Windows;

namespace FendeVel;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Stored before the StartupUri window loads and starts the install.
        FileUpdateManager.Instance.StoreArgs(e.Args);
    }
}
