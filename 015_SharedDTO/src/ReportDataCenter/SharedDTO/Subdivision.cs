/*
 * A named unit that points to its parent subdivision by id and also carries an ADGuid.
 */
using System;

namespace ReportsWebServer.SharedDTO
{
    public class Subdivision
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid ParentSubdivisionsId { get; set; }

        public Guid ADGuid { get; set; }
    }
}
