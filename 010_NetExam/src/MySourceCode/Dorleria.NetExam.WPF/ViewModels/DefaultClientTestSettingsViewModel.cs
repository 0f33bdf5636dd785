/*
 * Client-side test settings built from a TestSettingsBaseViewModel. The constructor copies
 * matching values from it with AutoMapper and then enables starting the test. It also adds two
 * flags, IsActualMethodic and IsOldMethodic.
 */
using AutoMapper;
using Catel.Data;

namespace Dorleria.NetExam.ViewModels
{
    public class DefaultClientTestSettingsViewModel: ClientTestSettingsBaseViewModel
    {
        public DefaultClientTestSettingsViewModel(TestSettingsBaseViewModel testSettingsBaseViewModel):base(testSettingsBaseViewModel)
        {
            // AutoMapper's static Mapper copies values from the source settings onto this
            // instance, according to the configured mapping.
            Mapper.Map(testSettingsBaseViewModel, this);
            // This is set after the map, so CanStartTest is always true on construction, whatever
            // the mapping wrote.
            CanStartTest = true;
        }

        public override string Title { get { return "DefaultClientTestSettingsViewModel view model."; } }

        #region Properties
        public static readonly PropertyData IsActualMethodicProperty = RegisterProperty(nameof(IsActualMethodic), typeof(bool), null, true, true, true);
        public bool IsActualMethodic
        {
            get { return GetValue<bool>(IsActualMethodicProperty); }
            set { SetValue(IsActualMethodicProperty, value); }
        }

        public  static readonly PropertyData IsOldMethodicProperty = RegisterProperty(nameof(IsOldMethodic), typeof(bool), null, true, true, true);
        public  bool IsOldMethodic
        {
            get { return GetValue<bool>(IsOldMethodicProperty); }
            set { SetValue(IsOldMethodicProperty, value); }
        }
        #endregion
    }
}
