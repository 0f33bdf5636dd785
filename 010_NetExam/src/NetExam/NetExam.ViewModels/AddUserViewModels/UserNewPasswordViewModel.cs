using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    /// Класс ViewModel для создания нового пользователя
    /// </summary>
    public class UserNewPasswordViewModel : ViewModelBase
    {

        public UserNewPasswordViewModel(Instructor instructor, bool isShowOldPassword, string info = "")
        {
            // создан новый пользователь
            this.Instructor = instructor;
            this.Info = info;
            this.IsShowOldPassword = isShowOldPassword;

        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title { get { return "UserNewPasswprd view model."; } }

        /// <summary>
        /// Пользователь (инструктор)
        /// </summary>
        [Model]
        public Instructor Instructor
        {
            get { return GetValue<Instructor>(InstructorProperty); }
            private set { SetValue(InstructorProperty, value); }
        }

        // Регистрация свойств ViewModel (они существуют в единственном экземпляре)
        /// <summary>
        /// Пользователь (инструктор)
        /// </summary>
        public static readonly PropertyData InstructorProperty = RegisterProperty("Instructor", typeof(Instructor));


        /// <summary>
        /// Информация для пользователя.
        /// </summary>
        public string Info
        {
            get { return GetValue<string>(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        // Регистрация свойств ViewModel (они существуют в единственном экземпляре)
        /// <summary>
        /// Информация для пользователя.
        /// </summary>
        public static readonly PropertyData InfoProperty = RegisterProperty("Info", typeof(string));

        /// <summary>
        /// Признак отображения старого кода доступа.
        /// </summary>
        public bool IsShowOldPassword
        {
            get { return GetValue<bool>(OldPasswordShowProperty); }
            set { SetValue(OldPasswordShowProperty, value); }
        }

        // Регистрация свойств ViewModel (они существуют в единственном экземпляре)
        /// <summary>
        /// Признак отображения старого кода доступа.
        /// </summary>
        public static readonly PropertyData OldPasswordShowProperty = RegisterProperty("IsShowOldPassword", typeof(bool));

    }
}
