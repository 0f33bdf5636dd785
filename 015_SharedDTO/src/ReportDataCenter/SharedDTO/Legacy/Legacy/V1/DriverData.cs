/*
 * Driver record that keeps passport and licence details as single strings and the resting pulse
 * directly on the driver instead of in nested objects.
 */
using System;

namespace ReportsWebServer.SharedDTO.Legacy.Legacy.V1
{
    public class DriverData
    {
        public Guid Id { get; set; }

        public string TrainingCategory { get; set; }

        public string DriverCode { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MidName { get; set; }

        public DateTime BirthDay { get; set; }

        public Guid SubdivisionId { get; set; }

        public string PassportData { get; set; }

        public string DrivingLicenseData { get; set; }

        public int DrivingExperience { get; set; }

        public int WorkExperience { get; set; }

        public string Position { get; set; }

        /// <summary>
        /// Stored as a plain int; this class checks no range.
        /// </summary>
        public int PulseInCalmState { get; set; }
    }
}
