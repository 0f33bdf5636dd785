/*
 * Base view model for the instructor's session settings. The constructor loads the test types and
 * preselects the first; Catel-registered properties hold the options. StartTestCommand can run
 * only with a selected group and test type. Running it calls StartTest, which by default validates
 * the fields, then raises CommandExecuted. Subclasses supply the test procedure and may override
 * StartTest, CanStartTest and CreateClientTestSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam.Legacy;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>The settings of a session chosen by the instructor (group, kind of test, limits), and its start.</summary>
    public abstract class TestSettingsBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Each PropertyData registers one Catel property; the wrappers below read and write
        /// through GetValue and SetValue, which also raise change notification.
        /// </summary>
        public static readonly PropertyData TestingTypesProperty = RegisterProperty(nameof(TestingTypes), typeof(IList<TestSettingsBase.TestType>));
        public static readonly PropertyData SelectedTestingTypeProperty = RegisterProperty(nameof(SelectedTestingType), typeof(TestSettingsBase.TestType));
        /// <summary>
        /// Defaults: IsIndividualTesting starts false and IsAllTesting starts true.
        /// </summary>
        public static readonly PropertyData IsIndividualTestingProperty = RegisterProperty(nameof(IsIndividualTesting), typeof(bool), false);
        public static readonly PropertyData IsAllTestingProperty = RegisterProperty(nameof(IsAllTesting), typeof(bool), true);
        public static readonly PropertyData IsQueryForNewTestProperty = RegisterProperty(nameof(IsQueryForNewTest), typeof(bool));
        /// <summary>
        /// Starts true, while IsQueryForNewTest itself starts false.
        /// </summary>
        public static readonly PropertyData IsQueryForNewTestEnabledProperty = RegisterProperty(nameof(IsQueryForNewTestEnabled), typeof(bool), true);
        /// <summary>
        /// No default is given, so TestTimeout and AcceptedErrors start null and ValidateFields
        /// reports both until they are set.
        /// </summary>
        public static readonly PropertyData TestTimeoutProperty = RegisterProperty(nameof(TestTimeout), typeof(int?));
        public static readonly PropertyData AcceptedErrorsProperty = RegisterProperty(nameof(AcceptedErrors), typeof(int?));
        public static readonly PropertyData IsRandomTicketProperty = RegisterProperty(nameof(IsRandomTicket), typeof(bool));
        public static readonly PropertyData IsShowResultsProperty = RegisterProperty(nameof(IsShowResults), typeof(bool));
        public static readonly PropertyData IsIgnoreErrorsProperty = RegisterProperty(nameof(IsIgnoreErrors), typeof(bool));
        public static readonly PropertyData IsShuffleQuestionsProperty = RegisterProperty(nameof(IsShuffleQuestions), typeof(bool));

        /// <summary>
        /// SelectedGroup reads through this shared model on every access rather than keeping its
        /// own copy.
        /// </summary>
        private readonly GroupControlModel _groupControlModel;
        private Command _startTestCommand;

        protected TestSettingsBaseViewModel(GroupControlModel groupControlModel, TestControlModel testControlModel, ITestTypeService testTypeService)
        {
            _groupControlModel = groupControlModel;
            TestControlModel = testControlModel;
            // The service's list is stored as given; an empty list leaves SelectedTestingType
            // null, and CanStartTest then stays false.
            TestingTypes = testTypeService.GetTypesList();
            SelectedTestingType = TestingTypes.FirstOrDefault();
        }

        /// <summary>A command of the settings was executed (StartTestCommand: the session is to start).</summary>
        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        public TestControlModel TestControlModel { get; }

        /// <summary>
        /// This property raises no change notification of its own; its value comes from the group
        /// model at the time it is read.
        /// </summary>
        public GroupModel SelectedGroup => _groupControlModel.SelectedGroup;

        public IList<TestSettingsBase.TestType> TestingTypes
        {
            get { return GetValue<IList<TestSettingsBase.TestType>>(TestingTypesProperty); }
            set { SetValue(TestingTypesProperty, value); }
        }

        public TestSettingsBase.TestType SelectedTestingType
        {
            get { return GetValue<TestSettingsBase.TestType>(SelectedTestingTypeProperty); }
            set { SetValue(SelectedTestingTypeProperty, value); }
        }

        public bool IsIndividualTesting
        {
            get { return GetValue<bool>(IsIndividualTestingProperty); }
            set { SetValue(IsIndividualTestingProperty, value); }
        }

        public bool IsAllTesting
        {
            get { return GetValue<bool>(IsAllTestingProperty); }
            set { SetValue(IsAllTestingProperty, value); }
        }

        public bool IsQueryForNewTest
        {
            get { return GetValue<bool>(IsQueryForNewTestProperty); }
            set { SetValue(IsQueryForNewTestProperty, value); }
        }

        public bool IsQueryForNewTestEnabled
        {
            get { return GetValue<bool>(IsQueryForNewTestEnabledProperty); }
            set { SetValue(IsQueryForNewTestEnabledProperty, value); }
        }

        /// <summary>Minutes for the test.</summary>
        public int? TestTimeout
        {
            get { return GetValue<int?>(TestTimeoutProperty); }
            set { SetValue(TestTimeoutProperty, value); }
        }

        public int? AcceptedErrors
        {
            get { return GetValue<int?>(AcceptedErrorsProperty); }
            set { SetValue(AcceptedErrorsProperty, value); }
        }

        public bool IsRandomTicket
        {
            get { return GetValue<bool>(IsRandomTicketProperty); }
            set { SetValue(IsRandomTicketProperty, value); }
        }

        public bool IsShowResults
        {
            get { return GetValue<bool>(IsShowResultsProperty); }
            set { SetValue(IsShowResultsProperty, value); }
        }

        public bool IsIgnoreErrors
        {
            get { return GetValue<bool>(IsIgnoreErrorsProperty); }
            set { SetValue(IsIgnoreErrorsProperty, value); }
        }

        public bool IsShuffleQuestions
        {
            get { return GetValue<bool>(IsShuffleQuestionsProperty); }
            set { SetValue(IsShuffleQuestionsProperty, value); }
        }

        /// <summary>
        /// Created on first access and reused afterwards; by the time the lambda runs,
        /// _startTestCommand holds this command, so the event carries it.
        /// </summary>
        public Command StartTestCommand => _startTestCommand ?? (_startTestCommand = new Command(() =>
        {
            StartTest();
            // Raised after StartTest returns, with a null parameter and the command's name so
            // handlers can tell which command ran.
            CommandExecuted?.Invoke(this, new CommandExecutedEventArgs(_startTestCommand, null, nameof(StartTestCommand)));
        }, CanStartTest));

        /// <summary>
        /// Validate(true) validates even if validation already ran, so the null checks in
        /// ValidateFields are applied at every start.
        /// </summary>
        protected virtual void StartTest() => Validate(true);

        /// <summary>
        /// Both a group and a test type are required; subclasses can add conditions by overriding.
        /// </summary>
        protected virtual bool CanStartTest() => SelectedGroup != null && SelectedTestingType != null;

        /// <summary>
        /// Each concrete settings view model names the procedure the session uses.
        /// </summary>
        public abstract ETestProcedures GetTestProcedure();

        /// <summary>The settings of one client PC, taken from these.</summary>
        public virtual ClientTestSettingsBaseViewModel CreateClientTestSettings(TestModel testModel) =>
            TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<DefaultClientTestSettingsViewModel>(this);

        /// <summary>
        /// Only null values are errors, so zero passes: AcceptedErrors 0 with TestTimeout 20 gives
        /// no errors. The messages say the accepted error count and the testing time are not set.
        /// </summary>
        protected override void ValidateFields(List<IFieldValidationResult> validationResults)
        {
            if (AcceptedErrors == null)
                validationResults.Add(FieldValidationResult.CreateError(AcceptedErrorsProperty, "Не задано допустимое количество ошибок."));
            if (TestTimeout == null)
                validationResults.Add(FieldValidationResult.CreateError(TestTimeoutProperty, "Не задано время тестирования."));
        }
    }
}
