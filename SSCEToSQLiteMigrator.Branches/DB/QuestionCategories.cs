/*
 * Maps one row of the QuestionCategories table: an id key, a required name and a required integer
 * ordinal.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "QuestionCategories")]
    public class QuestionCategories : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string name { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int ordinal { get; set; }
    }
}
