/*
 * Maps one instructor to one group by their two ids under its own id key, so the many-to-many
 * relation is held as two one-to-many ones.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class InstructorsToGroupsLink
    {
        public System.Guid Groups_id { get; set; }
        public System.Guid Instructors_id { get; set; }

        public System.Guid id { get; set; }
        public virtual Group Group { get; set; }
        public virtual Instructor Instructor { get; set; }
    }
}
