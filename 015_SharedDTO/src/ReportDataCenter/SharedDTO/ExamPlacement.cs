/*
 * Identifies an exam location by id, address and description, and ties it to a subdivision.
 */
using System;

namespace ReportsWebServer.SharedDTO
{
    public class ExamPlacement
    {
        public Guid Id { get; set; }

        public string Address { get; set; }

        public string Description { get; set; }

        public Guid SubdivisionId { get; set; }
    }
}
