/*
 * Stores an instructor account: Nick, the full name, a password string, the Savepasw flag, a
 * numeric role code in UserType and job details, with the instructor's exams, tickets and archive
 * entries. Groups are reached only through InstructorsToGroupsLink rows, not through a direct
 * collection of groups.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    using Dorleria.NetExam.Extensions;

    public class Instructor
    {
        #region Public Properties

        public Guid Id { get; set; }
        
        public string Nick { get; set; }
        
        public string LastName { get; set; }
        
        public string FirstName { get; set; }
    
        public string MidName { get; set; }
      
        public string Password { get; set; }
        
        /// <summary>
        /// 0 - false
        /// 1 - true
        /// </summary>
        public int Savepasw { get; set; }

        /// <summary>
        /// 0 - Штатный Инструктор;
        /// 1 - Администратор;
        /// 2 - Штатный Инструктор и Администратор;
        /// 3 - Суперадмин;
        /// </summary>
        public int UserType { get; set; }

        // Должность / Звание (ДАД)
        public string JobTitle { get; set; }

        // Старшина (ДАД)
        public string JobStatus { get; set; }

        // Место работы / База (ДАД)
        public string WorkPlace { get; set; }

        public virtual ICollection<Exam> Exams { get; set; }

        public virtual ICollection<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }

        public virtual ICollection<Ticket> Tickets { get; set; }

        public virtual List<ExamArchiveEntry> ExamArchiveEntries { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// All four collections start empty rather than null, so exams, group links, tickets and
        /// archive entries can be added to a new instructor without a null check.
        /// </summary>
        public Instructor()
        {
            this.Exams = new List<Exam>();
            this.InstructorsToGroupsLinks = new List<InstructorsToGroupsLink>();
            this.Tickets = new List<Ticket>();
            this.ExamArchiveEntries = new List<ExamArchiveEntry>();
        }

        #endregion
    }
}
