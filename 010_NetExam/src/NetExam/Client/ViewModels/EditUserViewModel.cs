namespace Dorleria.NetExam.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;

    using Dorleria.NetExam.DB.Entities;

    using Catel.Data;
    using Catel.IoC;
    using Catel.MVVM;

    using Dorleria.NetExam.Common;
    using Dorleria.NetExam.Service;
    using Dorleria.Toolkit.Extensions;

    /// <summary>
    /// EditUserViewModel view model.
    /// </summary>
    public class EditUserViewModel
        : ViewModelBase
    {
        #region Fields

        private readonly IInstructorService _instructorService;
        private readonly IMsgWindowService _msgWindowService;
        private Command<object> _createUserCommand;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="EditUserViewModel" /> class.</summary>
        public EditUserViewModel(Instructor user, IInstructorService instructorService, IProductConfiguration productConfiguration, IMsgWindowService msgWindowService)
        {
            SuspendValidation = true;
            _instructorService = instructorService;
            ProductConfiguration = productConfiguration;
            _msgWindowService = msgWindowService;
            User = user;

            if (!ProductConfiguration.IsUserTypeSelectable)
            {
                ActiveUserType = (int) UserTypesEnum.Instructor;
            }

            SuspendValidation = false;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>Gets the title of the view model.</summary>
        /// <value>The title.</value>
        public override string Title
        {
            get
            {
                return "EditUserViewModel view model.";
            }
        }

        #endregion Public Properties

        /// <summary>Register the <see langword="User" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData UserProperty = RegisterProperty("User", typeof(Instructor), null);

        /// <summary>Register the <see langword="Nick" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData NickProperty = RegisterProperty("Nick", typeof(string), string.Empty);

        /// <summary>Register the <see langword="FirstName" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData FirstNameProperty = RegisterProperty("FirstName", typeof(string), string.Empty);

        /// <summary>Register the <see langword="LastName" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData LastNameProperty = RegisterProperty("LastName", typeof(string), string.Empty);

        /// <summary>Register the <see langword="MidName" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData MidNameProperty = RegisterProperty("MidName", typeof(string), string.Empty);

        /// <summary>Register the <see langword="JobTitle" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData JobTitleProperty = RegisterProperty("JobTitle", typeof(string), null);

        /// <summary>Register the <see langword="JobStatus" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData JobStatusProperty = RegisterProperty("JobStatus", typeof(string), null);

        /// <summary>Register the <see langword="WorkPlace" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData WorkPlaceProperty = RegisterProperty("WorkPlace", typeof(string), null);

        /// <summary>Register the <see langword="ActiveUserType" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData ActiveUserTypeProperty = RegisterProperty("ActiveUserType", typeof(int), null);

        /// <summary>Register the <see langword="ProductConfiguration" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData ProductConfigurationProperty = RegisterProperty("ProductConfiguration", typeof(IProductConfiguration), null);

        /// <summary>Register the <see langword="DialogResult" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData DialogResultProperty = RegisterProperty("DialogResult", typeof(bool), null);

        /// <summary>Register the <see langword="Password" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData PasswordProperty = RegisterProperty("Password", typeof(string), null);

        /// <summary>Register the <see langword="VerifiedPassword" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData VerifiedPasswordProperty = RegisterProperty("VerifiedPassword", typeof(string), null);

        #region Свойства представления

        /// <summary>Gets or sets the property value.</summary>
        [Model]
        public Instructor User
        {
            get
            {
                return GetValue<Instructor>(UserProperty);
            }

            private set
            {
                SetValue(UserProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User", Mode = ViewModelToModelMode.Explicit)]
        public string Nick
        {
            get
            {
                return GetValue<string>(NickProperty);
            }

            set
            {
                SetValue(NickProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User")]
        public string FirstName
        {
            get
            {
                return GetValue<string>(FirstNameProperty);
            }

            set
            {
                SetValue(FirstNameProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User", Mode = ViewModelToModelMode.Explicit)]
        public string LastName
        {
            get
            {
                return GetValue<string>(LastNameProperty);
            }

            set
            {
                SetValue(LastNameProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User", Mode = ViewModelToModelMode.Explicit)]
        public string MidName
        {
            get
            {
                return GetValue<string>(MidNameProperty);
            }

            set
            {
                SetValue(MidNameProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User")]
        public string JobTitle
        {
            get
            {
                return GetValue<string>(JobTitleProperty);
            }

            set
            {
                SetValue(JobTitleProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User", Mode = ViewModelToModelMode.Explicit)]
        public string JobStatus
        {
            get
            {
                return GetValue<string>(JobStatusProperty);
            }

            set
            {
                SetValue(JobStatusProperty, value);
            }
        }
        
        public IEnumerable<string> UserTypes
        {
            get
            {
                return _instructorService.GetUserTypes();
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User", Mode = ViewModelToModelMode.Explicit)]
        public string WorkPlace
        {
            get
            {
                return GetValue<string>(WorkPlaceProperty);
            }

            set
            {
                SetValue(WorkPlaceProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        [ViewModelToModel("User", "UserType", Mode = ViewModelToModelMode.Explicit)]
        public int ActiveUserType
        {
            get
            {
                return GetValue<int>(ActiveUserTypeProperty);
            }

            set
            {
                SetValue(ActiveUserTypeProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        public IProductConfiguration ProductConfiguration
        {
            get
            {
                return GetValue<IProductConfiguration>(ProductConfigurationProperty);
            }

            set
            {
                SetValue(ProductConfigurationProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        public bool DialogResult
        {
            get
            {
                return GetValue<bool>(DialogResultProperty);
            }

            set
            {
                SetValue(DialogResultProperty, value);
            }
        }

        /// <summary>Gets или sets the property value.</summary>
        public string Password
        {
            get
            {
                return GetValue<string>(PasswordProperty);
            }

            set
            {
                SetValue(PasswordProperty, value);
            }
        }

        /// <summary>Gets или sets the property value.</summary>
        public string VerifiedPassword
        {
            get
            {
                return GetValue<string>(VerifiedPasswordProperty);
            }

            set
            {
                SetValue(VerifiedPasswordProperty, value);
            }
        }

        #endregion Свойства представления

        #region Команды

        public Command<object> CreateUserCommand
        {
            get
            {
                return _createUserCommand ?? (_createUserCommand = new Command<object>(CreateUser, null));
            }
        }
        protected override void ValidateFields(List<IFieldValidationResult> validationResults)
        {
            if (ActiveUserType == -1)
            {
                validationResults.Add(FieldValidationResult.CreateError(ActiveUserTypeProperty, MessageText.UserInputUserType));
            }

            if (string.IsNullOrEmpty(Nick = Nick.SafeTrim()))
            {
                validationResults.Add(FieldValidationResult.CreateError(NickProperty, MessageText.UserInputNick));
            }

            if (_instructorService.GetInstructorsList((UserTypesEnum)ActiveUserType).Any(i => i.Nick == Nick.SafeTrim()))
            {
                validationResults.Add(FieldValidationResult.CreateError(ActiveUserTypeProperty, MessageText.UserAlredyExist));
            }

            if (_instructorService.IsAdmin(Nick.SafeTrim()))
            {
                validationResults.Add(FieldValidationResult.CreateError(NickProperty, MessageText.UserNoNameAdmin));
            }

            if (string.IsNullOrEmpty(Password.SafeTrim()))
            {
                validationResults.Add(FieldValidationResult.CreateError(PasswordProperty, MessageText.UserInputPassword));
            }

            if (string.IsNullOrEmpty(VerifiedPassword))
            {
                validationResults.Add(FieldValidationResult.CreateError(PasswordProperty, MessageText.UserInputVerifedPassword));
            }

            if (Password != VerifiedPassword)
            {
                validationResults.Add(FieldValidationResult.CreateError(PasswordProperty, MessageText.UserInputVerifedPasswordError));
            }

            if (string.IsNullOrEmpty(FirstName.SafeTrim()))
            {
                validationResults.Add(FieldValidationResult.CreateError(FirstNameProperty, MessageText.UserInputFirstName));
            }

            if (string.IsNullOrEmpty(LastName.SafeTrim()))
            {
                validationResults.Add(FieldValidationResult.CreateError(LastNameProperty, MessageText.UserInputLastName));
            }

            if (string.IsNullOrEmpty(MidName.SafeTrim()))
            {
                validationResults.Add(FieldValidationResult.CreateError(MidNameProperty, MessageText.UserInputMidName));
            }

            if (ActiveUserType == (int)UserTypesEnum.Admin && string.IsNullOrWhiteSpace(JobTitle))
            {
                validationResults.Add(FieldValidationResult.CreateError(JobTitleProperty, MessageText.UserInputJobTitle));
            }

            if (ActiveUserType == (int)UserTypesEnum.Admin && string.IsNullOrWhiteSpace(JobStatus))
            {
                validationResults.Add(FieldValidationResult.CreateError(JobStatusProperty, MessageText.UserInputJobStatus));
            }
        }

        private void CreateUser(object parameter)
        {
            Validate(true);
            if (this.GetValidationContext().HasErrors)
            {
                var error = this.GetValidationContext().GetErrors().First();
                if (error is FieldValidationResult)
                {
                    //подсвечиваем поле с ошибкой
                    RaisePropertyChanged(() => ((FieldValidationResult) error).PropertyName);
                }

                _msgWindowService.Show(
                    error.Message,
                    string.Empty,
                    MsgWindowType.Ok);

                return;
            }

            UpdateExplicitViewModelToModelMappings();
            User.Password = Password;
            _instructorService.AddInstructor(User);
            _instructorService.SaveChanges();

            DialogResult = true;
        }

        #endregion
    }
}
