/*
 * Serializable copy of an instructor row, including the Password string as stored. Restore drops
 * the entry whose UserType is -1 before refilling the tables.
 */
using System;

namespace Dorleria.NetExam.DB.BackupData
{
    public class Instructor
    {
        public Guid Id { get; set; }
        public string Nick { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MidName { get; set; }
        public string Password { get; set; }
        public int Savepasw { get; set; }
        public int UserType { get; set; }
        public string JobTitle { get; set; }
        public string JobStatus { get; set; }
        public string WorkPlace { get; set; }
    }
}
