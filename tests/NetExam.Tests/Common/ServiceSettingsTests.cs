using Dorleria.NetExam.Settings;
using Xunit;

namespace NetExam.Tests.Common;

/// <summary>The automatic backup rests on its settings and the last backup's date surviving a restart.</summary>
/// <remarks>Tests that make settings (and so change ServiceSettings.Current) share this collection: they run one at a time.</remarks>
[Collection(nameof(ServiceSettings))]
public sealed class ServiceSettingsTests : IDisposable
{
    /// <summary>
    /// The folder is not made here; Dispose deletes it only if saving the settings made it.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid());

    [Fact]
    public void BackupSettingsAreReadBackFromTheSettingsFile()
    {
        var settings = new TempSettings(m_dir);
        // The backup folder defaults to "Backups" under the settings folder.
        Assert.Equal(Path.Combine(m_dir, "Backups"), settings.BackupPath);
        var lastBackup = new DateTime(2024, 5, 6, 7, 8, 9);
        settings.BackupActive = true;
        settings.BackupDays = 3;
        settings.LastBackup = lastBackup;
        settings.SaveSettings();

        var restarted = new TempSettings(m_dir);
        // DBPath comes from the second name joined to the settings folder.
        restarted.Initialization("officialDb.db", "netexam.sqlite3");
        Assert.True(restarted.BackupActive);
        Assert.Equal(3, restarted.BackupDays);
        Assert.Equal(lastBackup, restarted.LastBackup);
        // The port is never saved here, so 5555 is the value a restart gives.
        Assert.Equal(5555, restarted.Port);
        Assert.Equal(Path.Combine(m_dir, "netexam.sqlite3"), restarted.DBPath);
    }

    public void Dispose()
    {
        if (Directory.Exists(m_dir))
            Directory.Delete(m_dir, true);
    }

    /// <summary>Settings kept in a folder of the test's own, as GimsServiceSettings keeps them in its own.</summary>
    private sealed class TempSettings(string dir) : ServiceSettings
    {
        /// <summary>
        /// Overriding FullSettingsDir keeps the settings file in the test's temporary folder.
        /// </summary>
        public override string FullSettingsDir => dir;
    }
}
