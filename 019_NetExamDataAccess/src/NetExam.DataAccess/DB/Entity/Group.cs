/*
 * Maps a student group with a creation time, an optional date range and ticket category, and an
 * archive flag, linked to instructors through link rows and holding its students.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class Group
    {
        public System.Guid id { get; set; }
        public string name { get; set; }
        public System.DateTime created { get; set; }
        public Nullable<System.DateTime> fromDate { get; set; }
        public Nullable<System.DateTime> toDate { get; set; }
        public Nullable<System.Guid> TicketCategories_id { get; set; }
        public bool IsArchive { get; set; }
        public virtual TicketCategory TicketCategory { get; set; }
        public virtual ICollection<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }
        public virtual ICollection<Student> Students { get; set; }

        public Group()
        {
            this.InstructorsToGroupsLinks = new HashSet<InstructorsToGroupsLink>();
            this.Students = new HashSet<Student>();
        }

        /// <summary>
        /// Static, so one formatter serves every Group in the process; until it is set, name_cat
        /// falls back to the plain name.
        /// </summary>
        public static Func<Group, string> NameCatFormatter { get; set; }

        [NotMapped]
        public string name_cat => NameCatFormatter != null ? NameCatFormatter(this) : name;
    }
}
