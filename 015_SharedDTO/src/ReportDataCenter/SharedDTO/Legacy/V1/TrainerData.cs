/*
 * Profile of a trainer, including the ids of the devices they may use.
 */
using System;
using System.Collections.Generic;

namespace ReportsWebServer.SharedDTO.Legacy.V1
{
    public class TrainerData
    {
        public Guid Id { get; set; }

        public string Login { get; set; }

        public string FirstName { get; set; }

        public string MidName { get; set; }

        public string LastName { get; set; }

        public Guid SubdivisionId { get; set; }

        public string Position { get; set; }

        public string Contacts { get; set; }

        public List<Guid> AvailableDevices { get; set; }

        /// <summary>
        /// Builds the device list here so a new instance starts with an empty list, not null.
        /// </summary>
        public TrainerData()
        {
            AvailableDevices = new List<Guid>();
        }
    }
}
