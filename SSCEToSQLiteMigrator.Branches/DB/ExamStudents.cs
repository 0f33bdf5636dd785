/*
 * Maps one row of the ExamStudents table, which ties together an exam, a testing number, a student
 * and a question. It exposes four read-only navigation properties: Questions, ExamQuestion, Exam
 * and Students. Each one wraps an EntityReference that the relationship manager finds by
 * relationship and role name.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "ExamStudents")]
    public class ExamStudents : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid exam_id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int testing_num { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid student_id { get; set; }

        /// <summary>
        /// Both question_id and ExamQuestionId are nullable, so a row may name a Questions row, an
        /// ExamQuestion row, both or neither.
        /// </summary>
        [EdmScalarProperty(IsNullable = true)]
        public Guid? question_id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isBonus { get; set; }

        /// <summary>
        /// Stored as a required string, not a number, unlike AnwserNumber in TestResults.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
        public string answerNumber { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isCorrect { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? ExamQuestionId { get; set; }

        [EdmRelationshipNavigationProperty("databaseModel", "FK_ExamStudents_Questions", "Questions")]
        public Questions Questions => QuestionsReference.Value;

        /// <summary>
        /// Each read asks the relationship manager again. The relationship name here carries the
        /// databaseModel namespace prefix, while the attribute above gives the namespace and name
        /// separately.
        /// </summary>
        public EntityReference<Questions> QuestionsReference =>
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Questions>("databaseModel.FK_ExamStudents_Questions", "Questions");

        [EdmRelationshipNavigationProperty("databaseModel", "FK_ExamStudents_ExamQuestion", "ExamQuestion")]
        public ExamQuestion ExamQuestion => ExamQuestionReference.Value;

        public EntityReference<ExamQuestion> ExamQuestionReference =>
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExamQuestion>("databaseModel.FK_ExamStudents_ExamQuestion", "ExamQuestion");

        [EdmRelationshipNavigationProperty("databaseModel", "FK_ExamStudents_Exam", "Exam")]
        public Exam Exam => ExamReference.Value;

        public EntityReference<Exam> ExamReference =>
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Exam>("databaseModel.FK_ExamStudents_Exam", "Exam");

        [EdmRelationshipNavigationProperty("databaseModel", "FK_ExamStudents_Students", "Students")]
        public Students Students => StudentsReference.Value;

        public EntityReference<Students> StudentsReference =>
            ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Students>("databaseModel.FK_ExamStudents_Students", "Students");
    }
}
