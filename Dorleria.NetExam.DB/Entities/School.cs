/*
 * A school record with Name, Inn, Lic and optional begin and end dates for Lic; either date may be
 * null.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;

    public class School
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Inn { get; set; }
        public string Lic { get; set; }
        public DateTime? LicDtBegin { get; set; }
        public DateTime? LicDtEnd { get; set; }
    }
}
