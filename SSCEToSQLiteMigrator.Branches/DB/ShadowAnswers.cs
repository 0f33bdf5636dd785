/*
 * Maps one row of the ShadowAnswers table. It is shaped like Answers, but its examQuestionId links
 * it to an ExamQuestion rather than to a question.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "ShadowAnswers")]
    public class ShadowAnswers : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid examQuestionId { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int ordinalNumber { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string text { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isCorrect { get; set; }

        /// <summary>
        /// Read-only. It goes through ExamQuestionReference, which looks up the ExamQuestion role
        /// of databaseModel.FK_ShadowAnswers_ExamQuestion, and each read makes a fresh lookup on
        /// the relationship manager.
        /// </summary>
        [EdmRelationshipNavigationProperty("databaseModel", "FK_ShadowAnswers_ExamQuestion", "ExamQuestion")]
        public ExamQuestion ExamQuestion => ExamQuestionReference.Value;

        public EntityReference<ExamQuestion> ExamQuestionReference =>
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExamQuestion>("databaseModel.FK_ShadowAnswers_ExamQuestion", "ExamQuestion");
    }
}
