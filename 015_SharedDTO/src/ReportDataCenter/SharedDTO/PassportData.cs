/*
 * Passport details kept as public fields: series, number, issuing body and issue date.
 */
using System;

namespace ReportsWebServer.SharedDTO
{
    public class PassportData
    {
        public string Series;

        public string Number;

        public string IssuedBy;
        
        public DateTime IssuedAt;
    }
}
