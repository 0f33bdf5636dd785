// Stand-in for SQLite.CodeFirst's SqliteSqlGenerator (the package is not served): turns the EF store model into
// the CREATE TABLE and CREATE INDEX statements of an SQLite database, one statement a line ("\r\n" between them).
// SQLite index names are global, so each index name is prefixed with its table.
namespace SQLite.CodeFirst
{
    using System.Collections.Generic;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Infrastructure.Annotations;
    using System.Linq;

    public class SqliteSqlGenerator
    {
        private const string IndexAnnotationName = "http://schemas.microsoft.com/ado/2013/11/edm/customannotation:Index";
        private readonly string defaultCollation;

        public SqliteSqlGenerator(string defaultCollation = null)
        {
            this.defaultCollation = defaultCollation;
        }

        public string Generate(EdmModel storeModel)
        {
            var statements = new List<string>();
            foreach (var set in storeModel.Container.EntitySets)
            {
                var keys = set.ElementType.KeyProperties;
                var autoKey = keys.Count == 1 && keys[0].IsStoreGeneratedIdentity ? keys[0] : null;
                // SQLite.CodeFirst column attributes such as Unique, Collate and SqlDefaultValue
                // are not read in this stub. Only keys, foreign keys, index annotations, length,
                // nullability and the default collation shape the SQL.
                var parts = set.ElementType.Properties.Select(p => $"[{p.Name}] " + (p == autoKey ? "INTEGER PRIMARY KEY AUTOINCREMENT" : Column(p))).ToList();
                if (autoKey == null) parts.Add($"PRIMARY KEY ({Columns(keys)})");
                foreach (var association in storeModel.Container.AssociationSets.Where(a => a.ElementType.Constraint != null))
                {
                    var constraint = association.ElementType.Constraint;
                    if (association.AssociationSetEnds[constraint.ToRole.Name].EntitySet != set) continue;
                    parts.Add($"FOREIGN KEY ({Columns(constraint.ToProperties)}) REFERENCES [{Table(association.AssociationSetEnds[constraint.FromRole.Name].EntitySet)}] ({Columns(constraint.FromProperties)})"
                        + (constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : string.Empty));
                }
                statements.Add($"CREATE TABLE [{Table(set)}] ({string.Join(", ", parts)});");

                var indexes = from p in set.ElementType.Properties
                              from a in p.MetadataProperties.Where(m => m.Name == IndexAnnotationName).Select(m => (IndexAnnotation)m.Value)
                              from i in a.Indexes
                              group new { p, i } by i.Name ?? "IX_" + p.Name;
                foreach (var index in indexes)
                {
                    var unique = index.Any(x => x.i.IsUnique) ? "UNIQUE " : string.Empty;
                    statements.Add($"CREATE {unique}INDEX [{Table(set)}_{index.Key}] ON [{Table(set)}] ({Columns(index.OrderBy(x => x.i.Order).Select(x => x.p))});");
                }
            }
            return string.Join("\r\n", statements);
        }

        private string Column(EdmProperty p)
        {
            var length = p.MaxLength.HasValue && !p.IsMaxLength ? $" ({p.MaxLength})" : string.Empty;
            var collation = defaultCollation != null && p.PrimitiveType?.PrimitiveTypeKind == PrimitiveTypeKind.String ? " COLLATE " + defaultCollation : string.Empty;
            return p.TypeName + length + (p.Nullable ? string.Empty : " NOT NULL") + collation;
        }

        private static string Table(EntitySet set) => set.Table ?? set.Name;

        private static string Columns(IEnumerable<EdmProperty> properties) => string.Join(", ", properties.Select(p => $"[{p.Name}]"));
    }
}
