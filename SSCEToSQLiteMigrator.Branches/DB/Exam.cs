/*
 * Maps one row of the Exam table; errorCount is the only nullable column. The related instructor
 * is reached through the Instructors navigation property.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Exam")]
    public class Exam : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid instructor_id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public DateTime dt { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int metodik { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public int? errorCount { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int timeLimit { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isRandomAnswersTicket { get; set; }

        /// <summary>
        /// Read-only; reads the instructor through InstructorsReference, which asks the
        /// relationship manager for the Instructors role of databaseModel.FK_Exam_Instructors, so
        /// both strings must match the names in the model.
        /// </summary>
        [EdmRelationshipNavigationProperty("databaseModel", "FK_Exam_Instructors", "Instructors")]
        public Instructors Instructors => InstructorsReference.Value;

        public EntityReference<Instructors> InstructorsReference =>
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Instructors>("databaseModel.FK_Exam_Instructors", "Instructors");
    }
}
