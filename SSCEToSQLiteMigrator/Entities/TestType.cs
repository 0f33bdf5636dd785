/*
 * Holds a test type: a Guid Id and a Name.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class TestType : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
