/*
 * Plain School record with Name, Inn, Lic and optional Lic begin and end dates; it has no
 * navigation properties or constructor logic.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class School:IEntity,IEntity<Guid>
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Inn { get; set; }
        public string Lic { get; set; }
        public DateTime? LicDtBegin { get; set; }
        public DateTime? LicDtEnd { get; set; }
    }
}
