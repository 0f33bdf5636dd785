/*
 * Settings view model that holds one selected GimsUserTicket. It reports a test as assigned only
 * when that ticket's Id equals the Guid it is asked about.
 */
namespace Dorleria.NetExam.Models
{
    using System;

    using Catel.Data;
    using global::NetExam.DataAccess.DB.Data;

    public class GimsClientTestSettingsModel : ClientTestSettingsModelBase
    {
        public static readonly PropertyData SelectedUserTicketProperty = RegisterProperty("SelectedUserTicket", typeof(GimsUserTicket));

        public GimsUserTicket SelectedUserTicket
        {
            get => GetValue<GimsUserTicket>(SelectedUserTicketProperty);
            set => SetValue(SelectedUserTicketProperty, value);
        }

        public override bool IsTestAssigned(Guid userTicketGuid)
        {
            var ut = SelectedUserTicket;
            // With no ticket selected, nothing counts as assigned, not even Guid.Empty.
            if (ut == null)
                return false;

            return ut.Id == userTicketGuid;
        }
    }
}
