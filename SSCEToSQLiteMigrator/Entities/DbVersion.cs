/*
 * Holds an integer Version, a ContentVersion string and an UpdateTime that may be null, keyed by
 * an int Id.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class DbVersion : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public int Version { get; set; }
        public string ContentVersion { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
