/*
 * Maps one row of the Questions table. text, isReadOnly and isArchive are required, while
 * categoryId, imageId, comments, ticket_id and OriginalNum may be null. ExamStudents reaches this
 * type through FK_ExamStudents_Questions.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Questions")]
    public class Questions : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string text { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool isReadOnly { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? categoryId { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? imageId { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string comments { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public Guid? ticket_id { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public int? OriginalNum { get; set; }

        /// <summary>
        /// Required here, whereas ExamQuestion has no archive column.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
        public bool isArchive { get; set; }
    }
}
