/*
 * Identifies a device by id, address and description, and ties it to a subdivision.
 */
using System;

namespace ReportsWebServer.SharedDTO.Legacy.V1
{
    public class NetworkDevice
    {
        public Guid Id { get; set; }

        public string Address { get; set; }

        public string Description { get; set; }

        public Guid SubdivisionId { get; set; }
    }
}
