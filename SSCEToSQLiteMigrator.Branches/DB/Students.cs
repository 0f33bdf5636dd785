/*
 * Maps one row of the Students table. name, groupId, code, category_type and IsArchive are
 * required. birthday, the doc_ document fields, card_number and jobPlace may be null.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Students")]
    public class Students : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string name { get; set; }

        /// <summary>
        /// A plain Guid column; this type declares no navigation property to Groups.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
        public Guid groupId { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int code { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public DateTime? birthday { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string doc_serial { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string doc_number { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public DateTime? doc_dt { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string doc_org { get; set; }

        /// <summary>
        /// A required int; this type defines no meaning for its values.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
        public int category_type { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string card_number { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool IsArchive { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string jobPlace { get; set; }
    }
}
