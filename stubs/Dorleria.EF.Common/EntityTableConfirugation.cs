// Stand-in for Dorleria.EF.Common's EntityTableConfirugation<T> (the maker's library, not public): an EF6 entity
// configuration bound to its table, whose columns are registered by name.
namespace Dorleria.EF.Common
{
    using System;
    using System.Data.Entity.ModelConfiguration;
    using System.Data.Entity.ModelConfiguration.Configuration;
    using System.Linq.Expressions;

    public class EntityTableConfirugation<T> : EntityTypeConfiguration<T> where T : class
    {
        public EntityTableConfirugation(string tableName)
        {
            ToTable(tableName);
        }

        protected PrimitivePropertyConfiguration RegisterColumn<TProperty>(Expression<Func<T, TProperty>> property, string column)
            where TProperty : struct =>
            Property(property).HasColumnName(column);

        protected PrimitivePropertyConfiguration RegisterColumn<TProperty>(Expression<Func<T, TProperty?>> property, string column)
            where TProperty : struct =>
            Property(property).HasColumnName(column);

        protected StringPropertyConfiguration RegisterColumn(Expression<Func<T, string>> property, string column) =>
            Property(property).HasColumnName(column);

        protected BinaryPropertyConfiguration RegisterColumn(Expression<Func<T, byte[]>> property, string column) =>
            Property(property).HasColumnName(column);
    }
}
