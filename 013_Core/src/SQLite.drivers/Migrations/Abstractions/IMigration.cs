/*
 * Contract for a versioned migration step and its follow-up actions.
 */
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.SQLite.Migrations;

public interface IMigration
{
    int Version { get; }
    void Migrate(Context context);
    void ExecutePostMigrationActions();
}
