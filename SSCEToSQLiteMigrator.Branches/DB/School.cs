/*
 * Maps one row of the School table. Apart from the id key, every column is nullable, including the
 * lic_dt_begin and lic_dt_end dates, so a row may hold nothing but its id.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "School")]
    public class School : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string name { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string inn { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string lic { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public DateTime? lic_dt_begin { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public DateTime? lic_dt_end { get; set; }
    }
}
