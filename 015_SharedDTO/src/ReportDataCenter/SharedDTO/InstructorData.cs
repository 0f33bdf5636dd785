/*
 * Profile of an instructor, including the ids of the exam placements they may use.
 */
using System;
using System.Collections.Generic;

namespace ReportsWebServer.SharedDTO
{
    public class InstructorData
    {
        public Guid Id { get; set; }

        public string Login { get; set; }

        public string FirstName { get; set; }

        public string MidName { get; set; }

        public string LastName { get; set; }

        public Guid SubdivisionId { get; set; }

        public string Position { get; set; }

        public string Contacts { get; set; }

        public List<Guid> AvailableExamPlacements { get; set; }

        public Guid ADGuid { get; set; }

        /// <summary>
        /// Creates the placement list up front so a newly built instance starts with an empty list
        /// rather than null; the setter can still replace it.
        /// </summary>
        public InstructorData()
        {
            AvailableExamPlacements = new List<Guid>();
        }  
    }
}
