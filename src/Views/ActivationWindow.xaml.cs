/*
 * Watches the view model for a successful activation, then opens the main window, hands it the
 * application's main-window role, and closes itself. Hyperlinks are opened through the shell.
 */
using System;
using System.Windows;
using GlossaDesktop.Services;
using GlossaDesktop.ViewModels;

namespace GlossaDesktop.Views;

public partial class ActivationWindow : Window
{
    public ActivationWindow()
    {
        InitializeComponent();

        // The handler is attached only when the XAML sets DataContext to an ActivationViewModel;
        // otherwise no switch to the main window happens.
        if (DataContext is ActivationViewModel vm)
        {
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ActivationViewModel.IsActivated) && vm.IsActivated)
                {
                    // Lisans doğrulandı — ana pencereyi aç
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // BeginInvoke runs the switch after the property-change notification has
                        // finished.
                        var main = new MainWindow();
                        // Uygulamanın ana penceresi devredilir; yoksa Close uygulamayı kapatır
                        Application.Current.MainWindow = main;
                        main.Show();
                        this.Close();
                    }));
                }
            };
        }
    }

    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = e.Uri.AbsoluteUri,
            UseShellExecute = true
        });
        // Marking the event handled stops the hyperlink from trying to navigate on its own.
        e.Handled = true;
    }
}
