/*
 * Maps one row of the InstructorsToGroupsLinks table, a link with its own id key that joins one
 * instructor to one group through two required Guid columns.
 */
using System;
using System.Data.Objects.DataClasses;

namespace NetExam.DB
{
    [EdmEntityType(NamespaceName = "databaseModel", Name = "InstructorsToGroupsLinks")]
    public class InstructorsToGroupsLinks : EntityObject
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public Guid id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid Instructors_id { get; set; }

        [EdmScalarProperty(IsNullable = false)]
        public Guid Groups_id { get; set; }
    }
}
