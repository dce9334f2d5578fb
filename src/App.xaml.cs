/*
 * Chooses the first window from the stored license state, then checks for updates in the
 * background so startup does not wait on the network. With a valid license the main window opens
 * directly; otherwise the activation window opens and later hands the main-window role to its
 * successor. The update check runs on a thread-pool task and sends its dialogs back to the UI
 * thread, where a required update ends the app.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using GlossaDesktop.Helpers;
using GlossaDesktop.Services;

namespace GlossaDesktop;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        try
        {
            // Geçerli lisans varsa doğrudan ana pencere, yoksa aktivasyon penceresi
            Window startWindow;
            if (SecureTokenStore.HasValidLicense())
            {
                startWindow = new Views.MainWindow();
            }
            else
            {
                startWindow = new Views.ActivationWindow();
            }

            // Setting MainWindow and OnMainWindowClose here means closing this window ends the
            // app, so ActivationWindow hands MainWindow over to its successor before closing itself.
            MainWindow = startWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            startWindow.Show();

            // Güncelleme kontrolü arka planda
            Task.Run(async () =>
            {
                try
                {
                    // This runs inside Task.Run, which is not awaited, so the first window is
                    // already showing while the update check runs.
                    var updateService = new UpdateService();
                    var updateInfo = await updateService.CheckForUpdatesAsync();
                    if (updateInfo != null)
                    {
                        // MessageBox and Shutdown need the UI thread, so the results are handled
                        // through Dispatcher.Invoke, which keeps this background task waiting
                        // until the dialogs close.
                        Dispatcher.Invoke(() =>
                        {
                            // The required check comes first: when it holds, the user is sent to
                            // the URL and the app shuts down, so the optional Yes/No prompt is
                            // never shown.
                            if (updateService.IsUpdateRequired(updateInfo))
                            {
                                MessageBox.Show(
                                    $"Zorunlu bir güncelleme mevcut (v{updateInfo.Latest}). Uygulamayı kullanmaya devam etmek için lütfen güncelleyin.\n\n{updateInfo.ReleaseNotes}",
                                    "Zorunlu Güncelleme",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                                updateService.LaunchUpdateUrl(updateInfo.Url);
                                Shutdown();
                                // This return leaves only the dispatcher lambda.
                                return;
                            }

                            // Because && short-circuits, the Yes/No dialog appears only when an
                            // update is available.
                            if (updateService.IsUpdateAvailable(updateInfo) &&
                                MessageBox.Show(
                                    $"Yeni bir güncelleme mevcut (v{updateInfo.Latest}). Şimdi indirmek ister misiniz?\n\n{updateInfo.ReleaseNotes}",
                                    "Güncelleme Mevcut",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Information) == MessageBoxResult.Yes)
                            {
                                updateService.LaunchUpdateUrl(updateInfo.Url);
                            }
                        });
                    }
                }
                catch (Exception)
                {
                }
            });
        }
        catch (Exception ex)
        {
            // Any exception while building or showing the first window ends up here; the message
            // and stack trace are shown before the app shuts down.
            MessageBox.Show(
                $"Uygulama başlatılırken bir hata oluştu:\n{ex.Message}\n\n{ex.StackTrace}",
                "Glossa Hata",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            Shutdown();
        }
    }
}
