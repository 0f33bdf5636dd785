/*
 * Maps one row of the Images table, holding the picture as two byte arrays, bigImage and
 * smallImage. Only those arrays and name may be null; categoryId and IsUserOwner are required.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Images")]
    public class Images : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public byte[] bigImage { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public byte[] smallImage { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string name { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid categoryId { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool IsUserOwner { get; set; }
    }
}
