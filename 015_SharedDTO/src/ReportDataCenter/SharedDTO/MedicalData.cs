/*
 * Medical details; an unset BloodType reads as I_Plus, the first member, rather than Unspecified.
 */
using System;

namespace ReportsWebServer.SharedDTO
{
    public enum EBloodTypes
    {
        I_Plus, I_Minus, II_Plus, II_Minus, III_Plus, III_Minus, IV_Plus, IV_Minus, Unspecified
    }

    public class MedicalData
    {
        public DateTime? MedicalCertificateExpiredAt;

        public int CalmPulse { get; set; }

        public EBloodTypes BloodType;
    }
}
