/*
 * Maps one row of the Groups table. name, created and IsArchive are required, while fromDate and
 * toDate are nullable, so a group may have no date range. Unlike the Group entity mapped in
 * GroupConfiguration, this type has no ticket category column.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Groups")]
    public class Groups : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string name { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public DateTime created { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public DateTime? fromDate { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public DateTime? toDate { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool IsArchive { get; set; }
    }
}
