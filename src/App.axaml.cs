/*
 * Starts the Avalonia application: loads its XAML and, under a desktop lifetime, creates the main
 * window bound to a new view model that is disposed when the program exits.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using EdTax.ViewModels;
using EdTax.Views;

namespace EdTax;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var mainWindowVm = new MainWindowVm();
            desktop.MainWindow = new MainWindow { DataContext = mainWindowVm };
            desktop.Exit += (_, _) => mainWindowVm.Dispose();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
