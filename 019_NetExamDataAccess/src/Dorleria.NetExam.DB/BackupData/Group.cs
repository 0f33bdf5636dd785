/*
 * Serializable copy of a group row. The optional dates and category id stay null when unset, and
 * properties are copied by name.
 */
using System;

namespace Dorleria.NetExam.DB.BackupData
{
    public class Group
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? TicketCategoriesId { get; set; }
        public bool IsArchive { get; set; }
    }
}
