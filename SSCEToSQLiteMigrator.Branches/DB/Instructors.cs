/*
 * Maps one row of the Instructors table. nick is the only required text column; password, the
 * three name parts and the job fields may be null, and savepasw and UserType are required. Exam
 * points at this type through FK_Exam_Instructors.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "Instructors")]
    public class Instructors : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public string nick { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string password { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string last_name { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string first_name { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string mid_name { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public bool savepasw { get; set; }

        /// <summary>
        /// A plain int; this type defines no meaning for its values.
        /// </summary>
        [EdmScalarProperty(IsNullable = false)]
        public int UserType { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string JobTitle { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string JobStatus { get; set; }

        [EdmScalarProperty(IsNullable = true)]
        public string WorkPlace { get; set; }
    }
}
