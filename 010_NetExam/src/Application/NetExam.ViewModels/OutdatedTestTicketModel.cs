/*
 * Read-only variant of TestTicketViewModel for outdated tickets. It forwards every dependency
 * unchanged to the base constructor and then turns editing off.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using global::NetExam.DataAccess.DB.Data;

namespace Dorleria.NetExam.ViewModels
{
    public class OutdatedTestTicketModel : TestTicketViewModel
    {
        public OutdatedTestTicketModel(GimsUserTicket userTicket, IUserTicketDbService userTicketDbService, TestListControlModel testListControlModel, TestEditorControlModel testEditorControlModel, InstructorPageControlModel instructorPageControlModel, TestControlModel testControlModel, ILocalizationService localizationService, IMsgWindowService msgWindowService) : base(userTicket, userTicketDbService, testListControlModel, testEditorControlModel, instructorPageControlModel, testControlModel, localizationService, msgWindowService)
        {
            // Set after the base constructor has finished, so this false value is what remains
            // once construction completes.
            CanEdit = false;
        }
    }
}
