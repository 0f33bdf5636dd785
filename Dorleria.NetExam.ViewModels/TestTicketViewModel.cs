/*
 * View model of one user ticket in the instructor's test list. It exposes the ticket's Name
 * through Catel model mapping and offers edit and remove commands. Both commands first ask whether
 * any test in the shared TestControlModel has this ticket assigned, and if so only show a
 * localized message. Editing hands the ticket to the editor model and switches the instructor page
 * to create mode. Removal asks for confirmation, clears the list's current ticket when it is this
 * one, then removes it through the ticket service.
 */
namespace Dorleria.NetExam.ViewModels
{
    using System.Linq;

    using Catel.Data;
    using Catel.MVVM;

    using Dorleria.NetExam.Common;
    using Dorleria.NetExam.Models;
    using Dorleria.NetExam.Service;
    using Dorleria.Toolkit.Localization;

    using global::NetExam.DataAccess.DB.Data;

    using NLog;

    public class TestTicketViewModel : ViewModelBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IUserTicketDbService _userTicketDbService;
        private readonly TestListControlModel _testListControlModel;
        private readonly TestEditorControlModel _testEditorControlModel;
        private readonly InstructorPageControlModel _instructorPageControlModel;
        private readonly TestControlModel _testControlModel;
        private readonly ILocalizationService _localizationService;
        private readonly IMsgWindowService _msgWindowService;

        /// <summary>
        /// Creates an instance with no ticket or services; EditTest and RemoveTest rely on the
        /// fields that only the other constructor sets.
        /// </summary>
        public TestTicketViewModel()
        {
        }

        public TestTicketViewModel(GimsUserTicket userTicket, IUserTicketDbService userTicketDbService, TestListControlModel testListControlModel,
            TestEditorControlModel testEditorControlModel, InstructorPageControlModel instructorPageControlModel, TestControlModel testControlModel,
            ILocalizationService localizationService, IMsgWindowService msgWindowService)
        {
            _userTicketDbService = userTicketDbService;
            _testListControlModel = testListControlModel;
            _testEditorControlModel = testEditorControlModel;
            _instructorPageControlModel = instructorPageControlModel;
            _testControlModel = testControlModel;
            _localizationService = localizationService;
            _msgWindowService = msgWindowService;
            UserTicket = userTicket;
            // Set true here so EditTestCommand starts enabled.
            CanEdit = true;
        }

        public static readonly PropertyData UserTicketProperty = RegisterProperty(nameof(UserTicket), typeof(GimsUserTicket));

        [Model]
        public GimsUserTicket UserTicket
        {
            get { return GetValue<GimsUserTicket>(UserTicketProperty); }
            private set { SetValue(UserTicketProperty, value); }
        }

        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));

        /// <summary>
        /// Mapped to UserTicket.Name, so edits reach the ticket object.
        /// </summary>
        [ViewModelToModel(nameof(UserTicket))]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly PropertyData CanEditProperty = RegisterProperty(nameof(CanEdit), typeof(bool));

        public bool CanEdit
        {
            get { return GetValue<bool>(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        private Command _editTestCommand;
        /// <summary>
        /// Can run only while CanEdit is true; RemoveTestCommand has no such condition.
        /// </summary>
        public Command EditTestCommand => _editTestCommand ?? (_editTestCommand = new Command(EditTest, () => CanEdit));

        private void EditTest()
        {
            Logger.Info("Редактировать тест {0}", UserTicket.Name);
            // An assigned ticket is never opened in the editor; the message and title come from
            // localization, with Russian fallbacks saying a ticket assigned to a student cannot be
            // edited.
            if (IsAssigned())
            {
                _msgWindowService.Show(_localizationService.GetValueOrDefault("TestListControl.DontEditTicketAssigned", "Нельзя редактировать тест, назначенный курсанту."),
                    _localizationService.GetValueOrDefault("TestListControl.EditTest", "Редактирование теста"));
                return;
            }

            // Clearing first means that assigning the same ticket again is still a change from
            // null to the ticket for anything observing UserTicket.
            _testEditorControlModel.UserTicket = null;
            _testEditorControlModel.UserTicket = UserTicket;
            _instructorPageControlModel.IsCreateTestMode = true;
        }

        private Command _removeTestCommand;
        public Command RemoveTestCommand => _removeTestCommand ?? (_removeTestCommand = new Command(RemoveTest));

        private void RemoveTest()
        {
            // An assigned ticket is never removed; only a message is shown.
            if (IsAssigned())
            {
                _msgWindowService.Show(_localizationService.GetValueOrDefault("TestTicketViewModel.DontRemoveTicketAssigned", "Нельзя удалить тест, назначенный курсанту."),
                    _localizationService.GetValueOrDefault("TestTicketViewModel.RemoveTest", "Удаление теста"));
                return;
            }

            // Only an explicit yes proceeds; both a no and a null result leave the ticket in
            // place.
            if (_msgWindowService.Show(_localizationService.GetValueOrDefault("TestTicketViewModel.ReallyRemoveTest", "Вы действительно хотите удалить тест?"),
                    _localizationService.GetValueOrDefault("TestTicketViewModel.RemoveTest", "Удаление теста"), MsgWindowType.YesNo) != true)
                return;

            Logger.Info("Удалить тест {0}", UserTicket.Name);
            // The null-conditional makes an empty selection compare as different, so it is left
            // alone.
            if (_testListControlModel.UserTicket?.Id == UserTicket.Id)
                _testListControlModel.UserTicket = null;
            // The selection is cleared before removal, so the list no longer points at the removed
            // ticket.
            _userTicketDbService.Remove(UserTicket);
        }

        /// <summary>
        /// True when any test's settings report this ticket id as assigned; a test with no
        /// ClientTestSettingsModel counts as not assigned because null is not true.
        /// </summary>
        private bool IsAssigned() => _testControlModel.TestList.Any(t => t.ClientTestSettingsModel?.IsTestAssigned(UserTicket.Id) == true);
    }
}
