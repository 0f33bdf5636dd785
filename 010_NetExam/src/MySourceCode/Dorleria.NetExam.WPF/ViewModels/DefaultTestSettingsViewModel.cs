/*
 * Default teacher-side test settings that add four flags to TestSettingsBaseViewModel: actual or
 * old methodic, and individual or all testing. The constructor passes its group, test and
 * test-type services to the base unchanged. GetTestProcedure turns the selected test type and the
 * IsActualMethodic flag into a test procedure by looking both up in TestProcedureUtil's
 * dictionary. IsOldMethodic and the testing-mode flags play no part in that lookup.
 */
using System;
using Catel.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;
using SharedNetExam.Legacy;
using Tuple = System.Tuple;

namespace Dorleria.NetExam.ViewModels
{
    public class DefaultTestSettingsViewModel:TestSettingsBaseViewModel
    {
        public DefaultTestSettingsViewModel(GroupControlModel groupControlModel, TestControlModel testControlModel, ITestTypeService testTypeService)
            :base(groupControlModel, testControlModel, testTypeService)
        {
            
        }

        public override string Title { get { return "DefaultTestSettings view model."; } }

        #region properties
        public static readonly PropertyData IsActualMethodicProperty = RegisterProperty(nameof(IsActualMethodic), typeof (bool), null, true, true, true);
        public bool IsActualMethodic
        {
            get { return GetValue<bool>(IsActualMethodicProperty); }
            set { SetValue(IsActualMethodicProperty, value); }
        }

        public static readonly PropertyData IsOldMethodicProperty = RegisterProperty(nameof(IsOldMethodic), typeof (bool), null, true, true, true);
        public bool IsOldMethodic
        {
            get { return GetValue<bool>(IsOldMethodicProperty); }
            set { SetValue(IsOldMethodicProperty, value); }
        }

        public static readonly PropertyData IsIndividualTestingProperty = RegisterProperty(nameof(IsIndividualTesting), typeof (bool), null, true, true, true);
        public bool IsIndividualTesting
        {
            get { return GetValue<bool>(IsIndividualTestingProperty); }
            set { SetValue(IsIndividualTestingProperty, value); }
        }

        public static readonly PropertyData IsAllTestingProperty = RegisterProperty(nameof(IsAllTesting), typeof (bool), null, true, true, true);
        public bool IsAllTesting
        {
            get { return GetValue<bool>(IsAllTestingProperty); }
            set { SetValue(IsAllTestingProperty, value); }
        }

        #endregion
        /// <summary>
        /// System.Tuple compares by value, so a freshly built (type, flag) key matches an equal key
        /// in the dictionary. A combination with no entry throws KeyNotFoundException. Example: a
        /// type paired with IsActualMethodic false needs an entry whose key is (type, false).
        /// </summary>
        public override ETestProcedures GetTestProcedure()
        {
            return TestProcedureUtil.TestTypeAndMethodicToTestProcedureDictionary[
                new Tuple<ETestTypes, bool>(SelectedTestingType.Type, IsActualMethodic)];
        }
    }
}
