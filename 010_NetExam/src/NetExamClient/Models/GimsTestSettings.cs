/*
 * Plain field bag extending TestSettingsBase with the chosen ship type and region groups, their
 * leaf test groups, collections of selected groups, and a user ticket.
 */
using System.Collections.Generic;
using RalveVex.SharedDTO;
using NetExam.DataAccess.DB.Data;

namespace Dorleria.NetExam.Models
{
    public class GimsTestSettings : TestSettingsBase
    {
        public Group SelectedShipType;

        public Group SelectedShipRegion;

        public IEnumerable<Group> SelectedShipTypes;

        public IEnumerable<Group> SelectedShipRegions;

        public LeafGroup SelectedShipTypeTest;

        public LeafGroup SelectedShipRegionTest;

        public GimsUserTicket SelectedUserTicket;
    }
}
