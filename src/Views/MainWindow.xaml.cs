/*
 * When a language radio button is checked, its Tag becomes the view model's language filter, or
 * ALL when the Tag is missing.
 */
using System.Windows;
using System.Windows.Controls;
using GlossaDesktop.ViewModels;

namespace GlossaDesktop.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void LangFilter_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton rb && DataContext is MainViewModel vm)
        {
            vm.SelectedLang = rb.Tag?.ToString() ?? "ALL";
        }
    }
}
