/*
 * Keeps a local SQLite copy of the dictionary (terms, their definitions and examples) and answers
 * the app's lookups from it. The constructor opens one connection, turns on recursive triggers and
 * builds the schema, and every later call runs Dapper queries on that same connection until
 * Dispose closes it. Sync batches enter through UpsertSyncData in one transaction, while triggers
 * copy each change to terms into an FTS5 index that SearchFts joins back to terms by rowid.
 * Alphabetical paging, the count and the newest updatedAt read terms directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Dapper;
using Microsoft.Data.Sqlite;
using GlossaDesktop.Models;

namespace GlossaDesktop.Data
{
    public class GlossaDbContext : IDisposable
    {
        /// <summary>
        /// Resolved once for all instances under the per-user local application data folder, ending
        /// in Glossa\Glossa\glossa_dictionary.db.
        /// </summary>
        private static readonly string DbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Glossa", "Glossa", "glossa_dictionary.db");

        private readonly SqliteConnection _connection;

        public GlossaDbContext()
        {
            var dbDir = Path.GetDirectoryName(DbPath)!;
            // CreateDirectory does nothing when the folder exists; SQLite creates a missing
            // database file on open but not its missing parent folders.
            Directory.CreateDirectory(dbDir);

            _connection = new SqliteConnection($"Data Source={DbPath}");
            _connection.Open();
            // INSERT OR REPLACE deletes the old row, and only with recursive triggers does that
            // fire the delete trigger that takes it out of the full-text index.
            _connection.Execute("PRAGMA recursive_triggers = ON");

            // Runs on every construction; each statement uses IF NOT EXISTS, so an existing
            // database keeps its data and only missing objects are added.
            InitializeSchema();
        }

        private void InitializeSchema()
        {
            // terms_fts is an external-content FTS5 table: it stores only the index and reads
            // column values from terms by rowid, so the three triggers have to mirror every
            // insert, delete and update of terms. The 'delete' form passes the old values because
            // FTS5 needs them to remove the right index entries. Only text, lang, partOfSpeech,
            // article and level are indexed.
            _connection.Execute(@"
                CREATE TABLE IF NOT EXISTS terms (
                    id TEXT PRIMARY KEY,
                    text TEXT NOT NULL,
                    lang TEXT NOT NULL,
                    partOfSpeech TEXT,
                    gender TEXT,
                    article TEXT,
                    plural TEXT,
                    genitive TEXT,
                    comparative TEXT,
                    superlative TEXT,
                    pastTense TEXT,
                    pastParticiple TEXT,
                    presentParticiple TEXT,
                    auxiliary TEXT,
                    pronunciation TEXT,
                    syllables TEXT,
                    level TEXT,
                    etymology TEXT,
                    source TEXT,
                    updatedAt TEXT
                );

                CREATE TABLE IF NOT EXISTS definitions (
                    id TEXT PRIMARY KEY,
                    termId TEXT NOT NULL,
                    meaning TEXT NOT NULL,
                    context TEXT,
                    domain TEXT,
                    language TEXT,
                    usageNote TEXT,
                    sourceCitation TEXT,
                    FOREIGN KEY (termId) REFERENCES terms(id) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS examples (
                    id TEXT PRIMARY KEY,
                    termId TEXT NOT NULL,
                    sentence TEXT NOT NULL,
                    translation TEXT,
                    translationLang TEXT,
                    source TEXT,
                    FOREIGN KEY (termId) REFERENCES terms(id) ON DELETE CASCADE
                );

                -- FTS5 sanal tablosu (content-sync modunda)
                CREATE VIRTUAL TABLE IF NOT EXISTS terms_fts USING fts5(
                    text, lang, partOfSpeech, article, level,
                    content='terms',
                    content_rowid='rowid'
                );

                -- FTS5 otomatik güncelleme trigger'ları
                CREATE TRIGGER IF NOT EXISTS terms_ai AFTER INSERT ON terms BEGIN
                    INSERT INTO terms_fts(rowid, text, lang, partOfSpeech, article, level)
                    VALUES (new.rowid, new.text, new.lang, new.partOfSpeech, new.article, new.level);
                END;

                CREATE TRIGGER IF NOT EXISTS terms_ad AFTER DELETE ON terms BEGIN
                    INSERT INTO terms_fts(terms_fts, rowid, text, lang, partOfSpeech, article, level)
                    VALUES ('delete', old.rowid, old.text, old.lang, old.partOfSpeech, old.article, old.level);
                END;

                CREATE TRIGGER IF NOT EXISTS terms_au AFTER UPDATE ON terms BEGIN
                    INSERT INTO terms_fts(terms_fts, rowid, text, lang, partOfSpeech, article, level)
                    VALUES ('delete', old.rowid, old.text, old.lang, old.partOfSpeech, old.article, old.level);
                    INSERT INTO terms_fts(rowid, text, lang, partOfSpeech, article, level)
                    VALUES (new.rowid, new.text, new.lang, new.partOfSpeech, new.article, new.level);
                END;

                CREATE INDEX IF NOT EXISTS idx_definitions_termId ON definitions(termId);
                CREATE INDEX IF NOT EXISTS idx_examples_termId ON examples(termId);
                CREATE INDEX IF NOT EXISTS idx_terms_lang ON terms(lang);
                CREATE INDEX IF NOT EXISTS idx_terms_updatedAt ON terms(updatedAt);
            ");
        }

        /// <summary>
        /// FTS5 ile hızlı arama. Prefix matching kullanır (yazı yazarken anında sonuç).
        /// </summary>
        public IEnumerable<Term> SearchFts(string query, string? lang = null, int limit = 50, int offset = 0)
        {
            // Blank or one-character input returns an empty result without touching the database,
            // so a single-letter prefix is never searched.
            if (string.IsNullOrWhiteSpace(query) || query.Length < 2)
                return Enumerable.Empty<Term>();

            // The text is quoted as one FTS5 string, so punctuation is not read as query syntax,
            // and only the text column is searched. The trailing asterisk makes this a prefix
            // query. For example, "hau" becomes text:"hau"*, which matches "haus" and "hauptstadt".
            var ftsQuery = "text:\"" + query.Trim().Replace("\"", "\"\"") + "\"*"; // prefix matching
            // The trimmed text, unquoted, is used only to rank rows, not to match them.
            var exactQuery = query.Trim();

            string sql;
            // A null or empty lang, or the value ALL, means no language filter; any other value
            // must equal terms.lang exactly.
            if (!string.IsNullOrEmpty(lang) && lang != "ALL")
            {
                // Rows are ranked in tiers: 0 for a whole-text match ignoring case, 1 for text
                // starting with the query, 2 for the rest, then shorter text first, then FTS5
                // rank. For the query haus, Haus is tier 0, Hausaufgabe tier 1, and das Haus tier
                // 2, since FTS5 matched its second word.
                sql = @"
                    SELECT t.* FROM terms t
                    INNER JOIN terms_fts ON t.rowid = terms_fts.rowid
                    WHERE terms_fts MATCH @Query AND t.lang = @Lang
                    ORDER BY
                        CASE
                            WHEN LOWER(t.text) = LOWER(@Exact) THEN 0
                            WHEN LOWER(t.text) LIKE LOWER(@Exact) || '%' THEN 1
                            ELSE 2
                        END,
                        LENGTH(t.text),
                        rank
                    LIMIT @Limit OFFSET @Offset";
                // Dapper binds the anonymous object's properties to the @ names, so the user's
                // text reaches SQLite only as parameter values.
                return _connection.Query<Term>(sql, new { Query = ftsQuery, Exact = exactQuery, Lang = lang, Limit = limit, Offset = offset });
            }
            else
            {
                sql = @"
                    SELECT t.* FROM terms t
                    INNER JOIN terms_fts ON t.rowid = terms_fts.rowid
                    WHERE terms_fts MATCH @Query
                    ORDER BY
                        CASE
                            WHEN LOWER(t.text) = LOWER(@Exact) THEN 0
                            WHEN LOWER(t.text) LIKE LOWER(@Exact) || '%' THEN 1
                            ELSE 2
                        END,
                        LENGTH(t.text),
                        rank
                    LIMIT @Limit OFFSET @Offset";
                return _connection.Query<Term>(sql, new { Query = ftsQuery, Exact = exactQuery, Limit = limit, Offset = offset });
            }
        }

        public Term? GetTermById(string termId)
        {
            // Returns null when no row has this id.
            return _connection.QueryFirstOrDefault<Term>(
                "SELECT * FROM terms WHERE id = @Id", new { Id = termId });
        }

        public IEnumerable<Definition> GetDefinitions(string termId)
        {
            return _connection.Query<Definition>(
                "SELECT * FROM definitions WHERE termId = @TermId", new { TermId = termId });
        }

        public IEnumerable<Example> GetExamples(string termId)
        {
            return _connection.Query<Example>(
                "SELECT * FROM examples WHERE termId = @TermId", new { TermId = termId });
        }

        /// <summary>
        /// Server'dan gelen tam sync datasını local DB'ye ekler/günceller.
        /// </summary>
        public void UpsertSyncData(IEnumerable<SyncTerm> syncTerms)
        {
            // The batch is one transaction: every term and child row is written, or on any
            // exception none is. Each Execute is given the transaction because
            // Microsoft.Data.Sqlite rejects commands on a connection with a pending transaction
            // unless they carry it.
            using var transaction = _connection.BeginTransaction();
            try
            {
                foreach (var term in syncTerms)
                {
                    // INSERT OR REPLACE matches on id: a new id inserts, an existing id deletes
                    // the old row and inserts the new one, which with recursive triggers on runs
                    // the delete and insert triggers on terms_fts. Rows whose ids are absent from
                    // the batch stay as they are.
                    _connection.Execute(@"
                        INSERT OR REPLACE INTO terms 
                        (id, text, lang, partOfSpeech, gender, article, plural, genitive,
                         comparative, superlative, pastTense, pastParticiple, presentParticiple,
                         auxiliary, pronunciation, syllables, level, etymology, source, updatedAt)
                        VALUES (@Id, @Text, @Lang, @PartOfSpeech, @Gender, @Article, @Plural, @Genitive,
                                @Comparative, @Superlative, @PastTense, @PastParticiple, @PresentParticiple,
                                @Auxiliary, @Pronunciation, @Syllables, @Level, @Etymology, @Source, @UpdatedAt)",
                        term, transaction);

                    // Definitions
                    foreach (var def in term.Definitions)
                    {
                        // The parent's id overwrites whatever TermId the child arrived with, so
                        // each child is stored under the term it was nested in.
                        def.TermId = term.Id;
                        _connection.Execute(@"
                            INSERT OR REPLACE INTO definitions 
                            (id, termId, meaning, context, domain, language, usageNote, sourceCitation)
                            VALUES (@Id, @TermId, @Meaning, @Context, @Domain, @Language, @UsageNote, @SourceCitation)",
                            def, transaction);
                    }

                    // Examples
                    foreach (var ex in term.Examples)
                    {
                        ex.TermId = term.Id;
                        _connection.Execute(@"
                            INSERT OR REPLACE INTO examples 
                            (id, termId, sentence, translation, translationLang, source)
                            VALUES (@Id, @TermId, @Sentence, @Translation, @TranslationLang, @Source)",
                            ex, transaction);
                    }
                }

                // Nothing of the batch is visible to other connections before this commit.
                transaction.Commit();
            }
            catch
            {
                // Rollback drops every row written so far, and throw rethrows the original
                // exception with its stack trace.
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Tüm terimleri alfabetik sırayla getirir (liste görünümü için).
        /// </summary>
        public IEnumerable<Term> GetTermsAlphabetical(string? lang = null, int limit = 200, int offset = 0)
        {
            // Same language rule as SearchFts: null, empty or ALL lists every language.
            if (!string.IsNullOrEmpty(lang) && lang != "ALL")
            {
                // COLLATE NOCASE ignores case for ASCII letters only; with limit 200, offset 200
                // returns the second page.
                return _connection.Query<Term>(
                    "SELECT * FROM terms WHERE lang = @Lang ORDER BY text COLLATE NOCASE LIMIT @Limit OFFSET @Offset",
                    new { Lang = lang, Limit = limit, Offset = offset });
            }

            return _connection.Query<Term>(
                "SELECT * FROM terms ORDER BY text COLLATE NOCASE LIMIT @Limit OFFSET @Offset",
                new { Limit = limit, Offset = offset });
        }

        public int GetTermCount()
        {
            return _connection.ExecuteScalar<int>("SELECT COUNT(*) FROM terms");
        }

        public string? GetLastSyncDate()
        {
            // MAX on a TEXT column compares strings, so it gives the latest time only if updatedAt
            // is stored in a sortable form such as ISO 8601; it returns null when terms is empty.
            return _connection.ExecuteScalar<string?>("SELECT MAX(updatedAt) FROM terms");
        }

        public void Dispose()
        {
            _connection?.Close();
            _connection?.Dispose();
        }
    }
}
