/*
 * Gathers a driver's profile into one object: identity, subdivision, nested passport, medical and
 * rating records, work details and an array of certifications.
 */
using System;

namespace ReportsWebServer.SharedDTO
{
    public class DriverData
    {
        public Guid Id { get; set; }

        public string TrainingCategory { get; set; }

        public string PersonnelCode { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MidName { get; set; }

        public string ImageId { get; set; }

        public DateTime BirthDay { get; set; }

        public Guid SubdivisionId{ get; set; }

        public PassportData PassportData { get; set; }

        /// <summary>
        /// Both the start date and the year count are stored, and this class derives neither from
        /// the other, so callers must keep the pair consistent.
        /// </summary>
        public DateTime DrivingExperienceFrom { get; set; }

        public int DrivingExperience { get; set; }

        public DateTime WorkExperienceFrom { get; set; }

        public int WorkExperience { get; set; }

        public string Position { get; set; }

        public MedicalData MedicalData { get; set; }

        public RatingData RatingData { get; set; }

        public Certification[] Certification { get; set; }
    }
}
