/*
 * Runs the dictionary screen from a local GlossaDbContext. It lists terms alphabetically or by
 * full-text search, loads definitions and examples for the selected term, and pulls new terms from
 * the server page by page. Changing SearchQuery or SelectedLang reruns the search at once, and
 * selecting a term reloads the detail lists. Sync fetches pages of 500 through LicenseService,
 * upserts them locally, then refreshes the count and the result list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using GlossaDesktop.Data;
using GlossaDesktop.Models;
using GlossaDesktop.Services;

namespace GlossaDesktop.ViewModels;

public class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// One context is created in the constructor and used for every query while this view model
    /// lives.
    /// </summary>
    private readonly GlossaDbContext _db;
    private string _searchQuery = string.Empty;
    /// <summary>
    /// ALL means no language filter and is passed to the database as null.
    /// </summary>
    private string _selectedLang = "ALL";
    private Term? _selectedTerm;
    private string _syncStatus = string.Empty;
    private bool _isSyncing;
    private int _termCount;

    public MainViewModel()
    {
        _db = new GlossaDbContext();
        SearchResults = new ObservableCollection<Term>();
        Definitions = new ObservableCollection<Definition>();
        Examples = new ObservableCollection<Example>();

        SearchCommand = new RelayCommand(ExecuteSearch);
        SyncCommand = new AsyncRelayCommand(ExecuteSyncAsync);

        // N0 adds group separators, so 12345 shows as 12,345 in an en-US culture.
        TermCount = _db.GetTermCount();
        SyncStatus = $"{TermCount:N0} terim yuklu";

        LoadInitialTerms();
    }

    private void LoadInitialTerms()
    {
        SearchResults.Clear();
        // With no search, at most 200 terms are shown, starting at offset 0.
        var terms = _db.GetTermsAlphabetical(SelectedLang == "ALL" ? null : SelectedLang, 200, 0);
        foreach (var t in terms)
            SearchResults.Add(t);
    }

    public string SearchQuery
    {
        get => _searchQuery;
        // Every set reruns the search against the database straight away.
        set { _searchQuery = value; OnPropertyChanged(); ExecuteSearch(); }
    }

    public string SelectedLang
    {
        get => _selectedLang;
        set { _selectedLang = value; OnPropertyChanged(); ExecuteSearch(); }
    }

    public ObservableCollection<Term> SearchResults { get; }

    public Term? SelectedTerm
    {
        get => _selectedTerm;
        // Setting this to null leaves both detail lists empty.
        set { _selectedTerm = value; OnPropertyChanged(); LoadTermDetails(); }
    }

    public ObservableCollection<Definition> Definitions { get; }
    public ObservableCollection<Example> Examples { get; }

    public string SyncStatus
    {
        get => _syncStatus;
        set { _syncStatus = value; OnPropertyChanged(); }
    }

    public bool IsSyncing
    {
        get => _isSyncing;
        set { _isSyncing = value; OnPropertyChanged(); }
    }

    public int TermCount
    {
        get => _termCount;
        set { _termCount = value; OnPropertyChanged(); }
    }

    public ICommand SearchCommand { get; }
    public ICommand SyncCommand { get; }

    private void ExecuteSearch()
    {
        SearchResults.Clear();

        // Queries shorter than 2 characters fall back to the alphabetical list. For example, "a"
        // shows up to 200 terms, while "ab" runs a full-text search capped at 50.
        if (string.IsNullOrWhiteSpace(SearchQuery) || SearchQuery.Length < 2)
        {
            LoadInitialTerms();
            return;
        }

        var results = _db.SearchFts(SearchQuery, SelectedLang == "ALL" ? null : SelectedLang, 50, 0);
        foreach (var r in results)
            SearchResults.Add(r);
    }

    private void LoadTermDetails()
    {
        Definitions.Clear();
        Examples.Clear();

        if (SelectedTerm == null) return;

        foreach (var d in _db.GetDefinitions(SelectedTerm.Id))
            Definitions.Add(d);

        foreach (var e in _db.GetExamples(SelectedTerm.Id))
            Examples.Add(e);
    }

    private async Task ExecuteSyncAsync()
    {
        IsSyncing = true;
        SyncStatus = "Senkronize ediliyor...";

        var totalSynced = 0;
        var offset = 0;
        // The last sync date is read once before the loop, so every page in this run uses the same
        // date and only offset changes.
        var lastSync = _db.GetLastSyncDate();

        // "hasMore=false" olana veya istek başarısız olana kadar devam et
        bool hasMore = true;
        while (hasMore)
        {
            var result = await LicenseService.SyncTermsAsync(lastSync, 500, offset);
            
            // A failed page stops the loop. Pages already upserted stay in the database, and the
            // status reports how many arrived.
            if (result == null)
            {
                 SyncStatus = totalSynced > 0
                     ? $"{totalSynced} terim güncellendi (bağlantı kesildi)"
                     : "Bağlantı hatası veya lisans süresi dolmuş.";
                 IsSyncing = false;
                 return;
            }

            // An empty page skips the upsert but still follows HasMore.
            if (result.Terms.Any())
            {
                _db.UpsertSyncData(result.Terms);
                totalSynced += result.Terms.Count;
                SyncStatus = $"İndiriliyor: {totalSynced}/{result.TotalCount} terim";
            }

            hasMore = result.HasMore;
            // Offset moves by the same 500 passed as the limit above, giving 0, 500, 1000 and so
            // on; change both together.
            offset += 500;
        }

        TermCount = _db.GetTermCount();
        SyncStatus = totalSynced > 0
            ? $"{totalSynced} terim guncellendi -- Toplam: {TermCount:N0}"
            : $"Zaten guncel -- Toplam: {TermCount:N0}";
        IsSyncing = false;

        // Reruns the current search so newly synced terms appear.
        ExecuteSearch();
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
