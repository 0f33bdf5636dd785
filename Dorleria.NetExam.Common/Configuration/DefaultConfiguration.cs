using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.Common
{
    public class DefaultConfiguration : IProductConfiguration
    {
        // The vendor's password of the official content files is not in the repository: this one stands for it.
        private const string OfficialDbPassword = "PLACEHOLDER_DATABASE_PASSWORD";

        /// <summary>The number of client workstations the protection key allows (0 until <see cref="Initialize"/>).</summary>
        public static int MaxConnections { get; private set; }

        int IProductConfiguration.MaxConnections => MaxConnections;

        public bool IsUserTypeSelectable => true;

        public int MaxQuestionCountInTest => 20;

        /// <summary>Reads the licence from the protection key; throws when there is no key.</summary>
        public static void Initialize() => MaxConnections = ProtectionWrapper.MaxConnections;

        /// <summary>The user database (SQLite).</summary>
        public static string GetConnectionString(string dbPath) => $"Data Source={dbPath}";

        /// <summary>A LiteDB content file, with the content password or (password null) without one.</summary>
        public static string GetOfficialBaseConnectionString(string path, string password = OfficialDbPassword) =>
            password == null ? $"Filename={path}" : $"Filename={path};Password={password}";

        /// <summary>The ticket categories the licensed product may use.</summary>
        public static IEnumerable<string> GetAvailableCategories() =>
            ExamSettingsManagerProtected.AvailableSettings.Select(s => s.CategoryName);
    }
}
