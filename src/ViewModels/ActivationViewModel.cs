/*
 * Backs the activation form. It holds the entered key and status text, shows a short device id,
 * and runs activation through LicenseService when the command fires. On success it only sets
 * IsActivated; the window listens for that change and moves on.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using GlossaDesktop.Helpers;
using GlossaDesktop.Services;

namespace GlossaDesktop.ViewModels;

public class ActivationViewModel : INotifyPropertyChanged
{
    private string _licenseKey = string.Empty;
    private string _statusMessage = string.Empty;
    private string _deviceIdDisplay = string.Empty;
    private bool _isActivating;
    private bool _isActivated;

    public ActivationViewModel()
    {
        DeviceIdDisplay = HardwareIdGenerator.GetShortDeviceId();
        // CanActivate is checked again whenever LicenseKey changes, and AsyncRelayCommand also
        // refuses a second run while one is still in progress.
        ActivateCommand = new AsyncRelayCommand(ActivateAsync, CanActivate);
    }

    public string LicenseKey
    {
        get => _licenseKey;
        set
        {
            _licenseKey = value;
            OnPropertyChanged();
            (ActivateCommand as AsyncRelayCommand)?.NotifyCanExecuteChanged();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set { _statusMessage = value; OnPropertyChanged(); }
    }

    public string DeviceIdDisplay
    {
        get => _deviceIdDisplay;
        set { _deviceIdDisplay = value; OnPropertyChanged(); }
    }

    public bool IsActivating
    {
        get => _isActivating;
        set { _isActivating = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsNotActivating)); }
    }

    public bool IsNotActivating => !_isActivating;

    public bool IsActivated
    {
        get => _isActivated;
        set { _isActivated = value; OnPropertyChanged(); }
    }

    public ICommand ActivateCommand { get; }

    private bool CanActivate() => !IsActivating && !string.IsNullOrWhiteSpace(LicenseKey);

    private async Task ActivateAsync()
    {
        // Kullanıcı tarafından yapıştırılan tırnak işaretlerini temizle
        var cleanKey = LicenseKey?.Trim()?.Trim('"', '\'') ?? string.Empty;
        
        // Example: a pasted "ABCD-1234-EFGH-5678" with quotes is 19 characters after the outer
        // quotes are removed, so it passes this length check; the server decides whether it is
        // valid.
        if (string.IsNullOrWhiteSpace(cleanKey) || cleanKey.Length < 16)
        {
            StatusMessage = "Lütfen geçerli bir lisans anahtarı girin (en az 16 karakter).";
            return;
        }

        // Setting IsActivating also raises IsNotActivating, so bindings to either property update
        // together.
        IsActivating = true;
        StatusMessage = "Lisans doğrulanıyor...";

        var (success, message) = await LicenseService.ActivateLicenseAsync(cleanKey);
        StatusMessage = message;
        // The reset happens after the await whatever the outcome, because ActivateLicenseAsync
        // reports errors as a message rather than throwing.
        IsActivating = false;

        if (success)
        {
            IsActivated = true;
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
