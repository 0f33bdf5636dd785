/*
 * Maps one row of the TestResults table. Student_id, AnwserNumber, isRightAnswer and test_dt are
 * required, while Ticket_id, Question_Id and AnswerTime are nullable. Properties keep the column
 * names exactly as spelled, AnwserNumber included, because the attributes bind by property name.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "TestResults")]
    public class TestResults : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? Ticket_id { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? Question_Id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid Student_id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public int AnwserNumber { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isRightAnswer { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public DateTime test_dt { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public int? AnswerTime { get; set; }
    }
}
