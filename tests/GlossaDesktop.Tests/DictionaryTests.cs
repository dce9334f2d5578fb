using CommunityToolkit.Mvvm.Input;
using Dapper;
using GlossaDesktop.Data;
using GlossaDesktop.Models;
using GlossaDesktop.ViewModels;
using Microsoft.Data.Sqlite;

namespace GlossaDesktop.Tests;

public class DictionaryTests
{
    private const int StandInTermCount = 6;

    /// <summary>
    /// Awaiting ExecuteAsync lets the assertions run after the whole sync has finished, not while
    /// it is still in flight.
    /// </summary>
    private static Task Sync(MainViewModel vm) => ((IAsyncRelayCommand)vm.SyncCommand).ExecuteAsync(null);

    private static async Task<MainViewModel> SyncedViewModel()
    {
        TestEnvironment.StartApiStandIn();
        TestEnvironment.EmptyDatabase();
        TestEnvironment.SaveLicense();
        var vm = new MainViewModel();
        await Sync(vm);
        return vm;
    }

    private static string[] Texts(MainViewModel vm) => vm.SearchResults.Select(t => t.Text).ToArray();

    [Fact]
    public async Task Sync_StoresEveryTermWithDetailsThenReportsUpToDate()
    {
        TestEnvironment.StartApiStandIn();
        TestEnvironment.EmptyDatabase();
        TestEnvironment.RemoveLicense();
        var vm = new MainViewModel();

        // With no licence file, this sync fails, so it shows the error status and stores no terms.
        await Sync(vm);
        Assert.Equal("Bağlantı hatası veya lisans süresi dolmuş.", vm.SyncStatus);
        // The failure path does not recount TermCount, so the database itself is asked
        using (var db = new GlossaDbContext())
            Assert.Equal(0, db.GetTermCount());
        Assert.False(vm.IsSyncing);

        TestEnvironment.SaveLicense();
        await Sync(vm);
        Assert.Equal(StandInTermCount, vm.TermCount);
        Assert.Equal($"{StandInTermCount} terim guncellendi -- Toplam: {StandInTermCount}", vm.SyncStatus);
        Assert.Equal(StandInTermCount, vm.SearchResults.Count);
        using (var db = new GlossaDbContext())
        {
            Assert.All(db.GetTermsAlphabetical(), t =>
            {
                Assert.NotEmpty(db.GetDefinitions(t.Id));
                Assert.NotEmpty(db.GetExamples(t.Id));
            });
        }

        // Nothing has changed since the last sync, so the status reports that everything is up to
        // date.
        await Sync(vm);
        Assert.Equal($"Zaten guncel -- Toplam: {StandInTermCount}", vm.SyncStatus);

        // A term delivered again under its id leaves the full-text index in step with the table
        using (var db = new GlossaDbContext())
            db.UpsertSyncData([new SyncTerm { Id = "en-happy", Text = "glad", Lang = "EN", UpdatedAt = "2026-11-07T09:00:00Z" }]);
        using (var connection = new SqliteConnection($"Data Source={TestEnvironment.DatabaseFile}"))
        {
            connection.Open();
            // The FTS5 integrity-check raises an error if the full-text index has drifted from the
            // terms table, and that error fails the test.
            connection.Execute("INSERT INTO terms_fts(terms_fts, rank) VALUES('integrity-check', 1)");
        }
    }

    [Fact]
    public async Task Search_RanksExactMatchFirstAndFiltersByLanguage()
    {
        var vm = await SyncedViewModel();

        vm.SearchQuery = "haus";
        Assert.Equal(new[] { "Haus", "Hausaufgabe" }, Texts(vm));

        vm.SearchQuery = "hau";
        // Matching ignores case, so both "haunt" and "Haus" match "hau".
        Assert.Equal(new[] { "Haus", "haunt", "Hauptstadt", "Hausaufgabe" }, Texts(vm));

        vm.SelectedLang = "EN";
        Assert.Equal(new[] { "haunt" }, Texts(vm));

        // One letter falls back to the alphabetical list of the chosen language
        vm.SelectedLang = "DE";
        vm.SearchQuery = "h";
        Assert.Equal(new[] { "Hauptstadt", "Haus", "Hausaufgabe", "laufen" }, Texts(vm));

        // Only the text is searched, not part of speech, article, level or language
        vm.SearchQuery = "no";
        Assert.Empty(vm.SearchResults);

        // Punctuation is searched as text, not read as query syntax
        vm.SearchQuery = "haus-";
        Assert.Equal(new[] { "Haus", "Hausaufgabe" }, Texts(vm));
    }

    [Fact]
    public async Task SelectedTerm_FillsAndClearsDefinitionsAndExamples()
    {
        var vm = await SyncedViewModel();

        // Setting SelectedTerm loads that term's definitions and examples, and setting it to null
        // clears them.
        vm.SelectedTerm = vm.SearchResults.Single(t => t.Text == "Haus");
        Assert.Equal("ev, bina", Assert.Single(vm.Definitions).Meaning);
        Assert.Equal("Das Haus ist groß.", Assert.Single(vm.Examples).Sentence);

        vm.SelectedTerm = null;
        Assert.Empty(vm.Definitions);
        Assert.Empty(vm.Examples);
    }
}
