/*
 * Maps one row of the ExamQuestion table, whose columns mirror those of Questions under
 * capitalized names, plus TicketName, CreationTime and OriginalQuestionId. ShadowAnswers and
 * ExamStudents reach it through their ExamQuestion relationships. In databaseEntities, its object
 * set is named ExamQuestions rather than ExamQuestion.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "ExamQuestion")]
    public class ExamQuestion : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string Text { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool IsReadOnly { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? CategoryId { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? ImageId { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string Comments { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? Ticket_id { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string TicketName { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public int? OriginalNum { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Required, unlike the nullable category, image and ticket columns above, so every row
        /// carries a value.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
        public Guid OriginalQuestionId { get; set; }
    }
}
