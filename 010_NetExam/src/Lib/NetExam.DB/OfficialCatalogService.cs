/*
 * Opens two LiteDB content databases, builds a read-only catalogizer over each in parallel, and
 * merges them into one multi-source catalogizer keyed by "gibdd" and "dopog". The constructor
 * checks both paths first and blocks until the asynchronous setup finishes. If any step fails, it
 * disposes whichever providers were already created and rethrows. Once built, the service maps
 * each source key back to its database provider, so an image id can be traced to its source and
 * then to the provider that stores it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Dopog.Catalogizer;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.MultiSource;
using Dorleria.Utilities.Catalogizer.LiteDB.Dopog.Factories;
using Dorleria.Utilities.Catalogizer.LiteDB.GibddLikeProducts.Factories;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using LiteDB;

namespace NetExam.DB
{
    public sealed class OfficialCatalogService : IDisposable
    {
        public const string DatabaseFileName = "officialDb.db";
        public const string DopogDatabaseFileName = "dopogDb.db";
        public const string GibddSourceKey = "gibdd";
        public const string DopogSourceKey = "dopog";

        /// <summary>
        /// Filled only after the catalogizer is built, so a constructed service holds both keys.
        /// Ordinal comparison makes key lookups case-sensitive.
        /// </summary>
        private readonly IReadOnlyDictionary<string, OfficialDatabaseProvider> _databaseProvidersBySourceKey;

        public OfficialCatalogService(string databasePath, string dopogDatabasePath)
        {
            var normalizedDatabasePath = ValidateDatabasePath(databasePath, "Official");
            var normalizedDopogDatabasePath = ValidateDatabasePath(dopogDatabasePath, "DOPOG");
            OfficialDatabaseProvider gibddProvider = null;
            OfficialDatabaseProvider dopogProvider = null;

            try
            {
                gibddProvider = new OfficialDatabaseProvider(normalizedDatabasePath);
                dopogProvider = new OfficialDatabaseProvider(normalizedDopogDatabasePath);

                // Running the async chain on the thread pool and blocking with GetResult keeps the
                // constructor synchronous. GetResult rethrows the original exception rather than
                // wrapping it in an AggregateException.
                var multiSourceCatalogizer = Task.Run(
                    async () =>
                    {
                        var gibddCatalogizerTask = GibddReadOnlyCatalogizerFactory.CreateInitializedAsync(
                            gibddProvider,
                            "Теоретический экзамен в ГИБДД. Сетевая версия.");
                        var dopogCatalogizerTask = DopogReadOnlyCatalogizerFactory.CreateInitializedAsync(dopogProvider);

                        // Both factories run at the same time. If either fails, this await throws
                        // and the catch below disposes both providers.
                        await Task.WhenAll(gibddCatalogizerTask, dopogCatalogizerTask).ConfigureAwait(false);

                        // Both tasks have already completed here, so these awaits only unwrap
                        // their results.
                        var gibddCatalogizer = await gibddCatalogizerTask.ConfigureAwait(false);
                        var dopogCatalogizer = await dopogCatalogizerTask.ConfigureAwait(false);

                        // The dopog catalogizer is cast to IGibddLikeReadOnlyCatalogizer so both
                        // sources share one interface. The cast throws InvalidCastException if the
                        // factory result does not implement it.
                        return await MultiSourceCatalogizerFactory.CreateInitializedAsync(
                            new[]
                            {
                                new CatalogSource(GibddSourceKey, gibddCatalogizer),
                                new CatalogSource(DopogSourceKey, (IGibddLikeReadOnlyCatalogizer)dopogCatalogizer)
                            }).ConfigureAwait(false);
                    })
                    .GetAwaiter()
                    .GetResult();

                _databaseProvidersBySourceKey = new Dictionary<string, OfficialDatabaseProvider>(StringComparer.Ordinal)
                {
                    { GibddSourceKey, gibddProvider },
                    { DopogSourceKey, dopogProvider }
                };
                Catalogizer = multiSourceCatalogizer;
            }
            catch
            {
                // A provider is still null if its constructor was never reached or threw, and
                // DisposeProviders skips nulls. For example, if the second provider fails to open,
                // only gibddProvider is disposed.
                DisposeProviders(new[] { dopogProvider, gibddProvider });
                throw;
            }
        }

        public IGibddLikeReadOnlyCatalogizer Catalogizer { get; }

        public ILiteDatabaseProvider DatabaseProvider
        {
            // The constructor always stores this key, so the lookup cannot miss on a constructed
            // service.
            get { return _databaseProvidersBySourceKey[GibddSourceKey]; }
        }

        public ILiteDatabaseProvider GetDatabaseProviderByImageId(Guid imageId)
        {
            // The cast relies on Catalogizer being the multi-source instance built in the
            // constructor. The key it returns then selects the matching provider.
            var sourceKey = ((IMultiSourceReadOnlyCatalogizer)Catalogizer).GetSourceKeyByImageId(imageId);

            return _databaseProvidersBySourceKey[sourceKey];
        }

        public void Dispose()
        {
            DisposeProviders(_databaseProvidersBySourceKey.Values.Reverse());
        }

        private static string ValidateDatabasePath(string databasePath, string databaseDescription)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
                throw new ArgumentException(databaseDescription + " database path is required.", nameof(databasePath));

            // Relative paths resolve against the current working directory, and the resolved path
            // is what the provider later opens.
            var normalizedPath = Path.GetFullPath(databasePath);
            if (!File.Exists(normalizedPath))
                throw new FileNotFoundException(databaseDescription + " content database was not found.", normalizedPath);

            return normalizedPath;
        }

        private static void DisposeProviders(IEnumerable<OfficialDatabaseProvider> databaseProviders)
        {
            // Every provider gets a Dispose attempt even if an earlier one throws. All failures
            // are reported together at the end.
            var disposeExceptions = new List<Exception>();

            foreach (var provider in databaseProviders)
            {
                if (provider == null)
                    continue;

                try
                {
                    provider.Dispose();
                }
                catch (Exception exception)
                {
                    disposeExceptions.Add(exception);
                }
            }

            if (disposeExceptions.Any())
                throw new AggregateException("One or more official database providers could not be disposed.", disposeExceptions);
        }

        private sealed class OfficialDatabaseProvider : LiteDatabaseProviderBase
        {
            private readonly string _databasePath;

            /// <summary>
            /// Passes null to the base and keeps the path itself. The parameterless
            /// CreateConnectionString override supplies that path.
            /// </summary>
            public OfficialDatabaseProvider(string databasePath)
                : base(null)
            {
                _databasePath = databasePath;
            }

            protected override ConnectionString CreateConnectionString()
            {
                return CreateConnectionString(_databasePath);
            }

            protected override ConnectionString CreateConnectionString(string filePath)
            {
                // Upgrade lets LiteDB convert an older-format file when it is opened.
                return new ConnectionString
                {
                    Filename = Path.GetFullPath(filePath),
                    Password = Common.Common.Password,
                    Connection = ConnectionType.Direct,
                    ReadOnly = false,
                    Upgrade = true
                };
            }
        }
    }
}
