/*
 * Main window code-behind that only loads its XAML-defined content.
 */
using Avalonia.Controls;

namespace EdTax.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
