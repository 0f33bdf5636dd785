/*
 * Maps one row of the Answers table for an Entity Framework ObjectContext, with id as the entity
 * key and every column non-nullable; ordinalNumber orders the answers that share a questionId.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Answers")]
    public class Answers : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid questionId { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int ordinalNumber { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string text { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isCorrect { get; set; }
    }
}
