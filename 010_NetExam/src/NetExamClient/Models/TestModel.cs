/*
 * Catel model tying one client to one test run. It holds the ClientModel given to the constructor,
 * the StudentModel taking the test, the client-specific test settings, and three flags.
 * ClientTestSettingsModel is typed as the abstract base, so any subclass such as
 * GimsClientTestSettingsModel can be stored there and asked IsTestAssigned. No property has a
 * change callback, so setting one updates nothing else in this class.
 */
namespace Dorleria.NetExam.Models
{
    using Catel.Data;

    public class TestModel : ModelBase
    {
        public TestModel(ClientModel clientModel)
        {
            ClientModel = clientModel;
        }

        public static readonly PropertyData ClientModelProperty = RegisterProperty(nameof(ClientModel), typeof(ClientModel));

        public ClientModel ClientModel
        {
            get { return GetValue<ClientModel>(ClientModelProperty); }
            set { SetValue(ClientModelProperty, value); }
        }
		/// <summary>
		/// Null until assigned, because the constructor sets only ClientModel.
		/// </summary>
		public static readonly PropertyData StudentModelProperty = RegisterProperty(nameof(StudentModel), typeof(StudentModel));

        public StudentModel StudentModel
        {
            get { return GetValue<StudentModel>(StudentModelProperty); }
            set { SetValue(StudentModelProperty, value); }
        }

        /// <summary>
        /// Null until settings are attached, so a caller must check for null before asking
        /// IsTestAssigned.
        /// </summary>
        public static readonly PropertyData ClientTestSettingsModelProperty = RegisterProperty(nameof(ClientTestSettingsModel), typeof(ClientTestSettingsModelBase));

        public ClientTestSettingsModelBase ClientTestSettingsModel
        {
            get { return GetValue<ClientTestSettingsModelBase>(ClientTestSettingsModelProperty); }
            set { SetValue(ClientTestSettingsModelProperty, value); }
        }

        /// <summary>
        /// Registered with an explicit false default through the generic overload. IsEnabled and
        /// TurnOffClientPC rely on bool's default, which is also false.
        /// </summary>
        public static readonly PropertyData CanInterruptProperty = RegisterProperty<bool>(nameof(CanInterrupt), typeof(bool), false);

        public bool CanInterrupt
        {
            get { return GetValue<bool>(CanInterruptProperty); }
            set { SetValue(CanInterruptProperty, value); }
        }

        public static readonly PropertyData IsEnabledProperty = RegisterProperty(nameof(IsEnabled), typeof(bool));

        public bool IsEnabled
        {
            get { return GetValue<bool>(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
        public static readonly PropertyData TurnOffClientPCProperty = RegisterProperty(nameof(TurnOffClientPC), typeof(bool));

        public bool TurnOffClientPC
        {
            get { return GetValue<bool>(TurnOffClientPCProperty); }
            set { SetValue(TurnOffClientPCProperty, value); }
        }
    }
}
