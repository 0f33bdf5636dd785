using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using SharedNetExam.Legacy;

namespace Dorleria.NetExam.ViewModels
{
    public class ClientTestSettingsBaseViewModel : ViewModelBase
    {
        protected ClientTestSettingsBaseViewModel()
        {
        }

        public ClientTestSettingsBaseViewModel(TestSettingsBaseViewModel testSettingsBaseViewModel)
        {
            SelectedTestingType = testSettingsBaseViewModel.SelectedTestingType;
            TestProcedure = testSettingsBaseViewModel.GetTestProcedure();
        }

        public override string Title => "ClientTestSettingsBaseViewModel view model.";

        /// <summary>
        /// Register the TestTimeout property so it is known in the class.
        /// </summary>
        public static readonly PropertyData TestTimeoutProperty =
            RegisterProperty(nameof(TestTimeout), typeof(int?));

        /// <summary>
        /// Gets or sets the TestTimeout value.
        /// </summary>
        public int? TestTimeout
        {
            get { return GetValue<int?>(TestTimeoutProperty); }
            set { SetValue(TestTimeoutProperty, value); }
        }

        /// <summary>
        /// Register the IsIndividualTesting property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsIndividualTestingProperty =
            RegisterProperty(nameof(IsIndividualTesting), typeof(bool), false);

        /// <summary>
        /// Gets or sets the IsIndividualTesting value.
        /// </summary>
        public bool IsIndividualTesting
        {
            get { return GetValue<bool>(IsIndividualTestingProperty); }
            set { SetValue(IsIndividualTestingProperty, value); }
        }

        /// <summary>
        /// Register the IsAllTesting property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsAllTestingProperty =
            RegisterProperty(nameof(IsAllTesting), typeof(bool), true);

        /// <summary>
        /// Gets or sets the IsAllTesting value.
        /// </summary>
        public bool IsAllTesting
        {
            get { return GetValue<bool>(IsAllTestingProperty); }
            set { SetValue(IsAllTestingProperty, value); }
        }

        /// <summary>
        /// Register the AcceptedErrors property so it is known in the class.
        /// </summary>
        public static readonly PropertyData AcceptedErrorsProperty =
            RegisterProperty(nameof(AcceptedErrors), typeof(int?));

        /// <summary>
        /// Gets or sets the AcceptedErrors value.
        /// </summary>
        public int? AcceptedErrors
        {
            get { return GetValue<int?>(AcceptedErrorsProperty); }
            set { SetValue(AcceptedErrorsProperty, value); }
        }

        /// <summary>
        /// Register the IsRandomTicket property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsRandomTicketProperty =
            RegisterProperty(nameof(IsRandomTicket), typeof(bool));

        /// <summary>
        /// Gets or sets the IsRandomTicket value.
        /// </summary>
        public bool IsRandomTicket
        {
            get { return GetValue<bool>(IsRandomTicketProperty); }
            set { SetValue(IsRandomTicketProperty, value); }
        }

        /// <summary>
        /// Register the IsShowResults property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsShowResultsProperty =
            RegisterProperty(nameof(IsShowResults), typeof(bool));

        /// <summary>
        /// Gets or sets the IsShowResults value.
        /// </summary>
        public bool IsShowResults
        {
            get { return GetValue<bool>(IsShowResultsProperty); }
            set { SetValue(IsShowResultsProperty, value); }
        }
        
        /// <summary>
        /// Register the IsQueryForNewTest property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsQueryForNewTestProperty =
            RegisterProperty(nameof(IsQueryForNewTest), typeof(bool));

        /// <summary>
        /// Gets or sets the IsQueryForNewTest value.
        /// </summary>
        public bool IsQueryForNewTest
        {
            get { return GetValue<bool>(IsQueryForNewTestProperty); }
            set { SetValue(IsQueryForNewTestProperty, value); }
        }

        /// <summary>
        /// Register the IsIgnoreErrors property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsIgnoreErrorsProperty =
            RegisterProperty(nameof(IsIgnoreErrors), typeof(bool));

        /// <summary>
        /// Gets or sets the IsIgnoreErrors value.
        /// </summary>
        public bool IsIgnoreErrors
        {
            get { return GetValue<bool>(IsIgnoreErrorsProperty); }
            set { SetValue(IsIgnoreErrorsProperty, value); }
        }

        /// <summary>
        /// Register the TestProcedure property so it is known in the class.
        /// </summary>
        public static readonly PropertyData TestProcedureProperty =
            RegisterProperty(nameof(TestProcedure), typeof(ETestProcedures));

        /// <summary>
        /// Gets or sets the TestProcedure value.
        /// </summary>
        public ETestProcedures TestProcedure
        {
            get { return GetValue<ETestProcedures>(TestProcedureProperty); }
            set { SetValue(TestProcedureProperty, value); }
        }

        /// <summary>
        /// Register the SelectedTestingType property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedTestingTypeProperty =
            RegisterProperty(nameof(SelectedTestingType), typeof(TestSettingsBase.TestType));

        /// <summary>
        /// Gets or sets the SelectedTestingType value.
        /// </summary>
        public TestSettingsBase.TestType SelectedTestingType
        {
            get { return GetValue<TestSettingsBase.TestType>(SelectedTestingTypeProperty); }
            set { SetValue(SelectedTestingTypeProperty, value); }
        }

        /// <summary>
        /// Register the CanStartTest property so it is known in the class.
        /// </summary>
        public static readonly PropertyData CanStartTestProperty =
            RegisterProperty(nameof(CanStartTest), typeof(bool));

        /// <summary>
        /// Gets or sets the CanStartTest value.
        /// </summary>
        public bool CanStartTest
        {
            get { return GetValue<bool>(CanStartTestProperty); }
            set { SetValue(CanStartTestProperty, value); }
        }

        /// <summary>
        /// Register the IsShuffleQuestions property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsShuffleQuestionsProperty =
            RegisterProperty(nameof(IsShuffleQuestions), typeof(bool), false);


        /// <summary>
        /// Gets or sets the IsShuffleQuestions value.
        /// </summary>
        public bool IsShuffleQuestions
        {
            get { return GetValue<bool>(IsShuffleQuestionsProperty); }
            set { SetValue(IsShuffleQuestionsProperty, value); }
        }

        public virtual TestSettingsBase GetTestSettings() => new TestSettingsBase
        {
            SelectedTestingType = SelectedTestingType,
            TestTimeout = TestTimeout,
            IsQueryForNewTest = IsQueryForNewTest,
            TestProcedure = TestProcedure,
            IsShowResults = IsShowResults,
            IsIgnoreErrors = IsIgnoreErrors,
            AcceptedErrors = AcceptedErrors,
            IsShuffleQuestions = IsShuffleQuestions
        };
    }
}
