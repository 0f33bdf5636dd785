/*
 * Maps an instructor account with login nick, password text, name parts, job details and the
 * integer fields savepasw and UserType, linked to exams, archive rows, groups and tickets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class Instructor
    {
        /// <summary>
        /// Starts all four collections empty, so a new instructor can be given exams, archive rows,
        /// group links and tickets before saving.
        /// </summary>
        public Instructor()
        {
            this.Exams = new HashSet<Exam>();
            this.ExamArchives = new HashSet<ExamArchive>();
            this.InstructorsToGroupsLinks = new HashSet<InstructorsToGroupsLink>();
            this.Tickets = new HashSet<Ticket>();
        }

        public System.Guid id { get; set; }
        public string nick { get; set; }
        public string last_name { get; set; }
        public string first_name { get; set; }
        public string mid_name { get; set; }
        public string password { get; set; }
        public int savepasw { get; set; }
        public int UserType { get; set; }
        public string JobTitle { get; set; }
        public string JobStatus { get; set; }
        public string WorkPlace { get; set; }
        public virtual ICollection<Exam> Exams { get; set; }
        public virtual ICollection<ExamArchive> ExamArchives { get; set; }
        public virtual ICollection<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }
        public virtual ICollection<Ticket> Tickets { get; set; }

    }
}
