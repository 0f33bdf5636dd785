/*
 * Describes one document a driver holds: its kind, number, category list and expiry date, all as
 * plain public fields.
 */
using System;

namespace ReportsWebServer.SharedDTO
{
    public enum ECertificationTypes
    {
        DrivingLicense,
        CommertialPilotLicense,
        BulldozerLicense
    }

    public class Certification
    {
        public ECertificationTypes DocType;

        public string DocNumber;

        public string[] Categories;

        public DateTime ExpiredAt;
    }
}
