/*
 * Holds the user-facing Russian message texts as constants, grouped by prefix: User for accounts,
 * Lesson for testing sessions and workstations, Group, Student, DB for backup and connection, then
 * main window, port and school licence texts. Some names are aliases of others, and several texts
 * are yes/no confirmation questions.
 */
namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Each value is a const, so it is copied into every assembly that uses it when that assembly
    /// is compiled. Editing a text means rebuilding those assemblies, not only this one.
    /// </summary>
    public static class MessageText
    {
        /// <summary>
        /// Account texts: prompts for missing login fields, password confirmation checks, the
        /// reserved admin name, and the delete confirmation.
        /// </summary>
        public const string UserInputNick = "Введите имя учетной записи.";
        public const string UserInputPassword = "Введите пароль.";
        public const string UserInputPasswordVerifed = "Введите подтверждение пароля.";
        /// <summary>
        /// Alias with the same value as UserInputPasswordVerifed, so either name gives the
        /// identical string.
        /// </summary>
        public const string UserInputVerifedPassword = UserInputPasswordVerifed;
        public const string UserInputPasswordVerifedError = "Пароль и подтверждение пароля не совпадают.";
        /// <summary>
        /// Alias of UserInputPasswordVerifedError; both names produce the same text.
        /// </summary>
        public const string UserInputVerifedPasswordError = UserInputPasswordVerifedError;
        public const string UserInputOldPassword = "Старый пароль введен неверно.";
        public const string UserInputUserType = "Выберите тип пользователя.";
        public const string UserInputFirstName = "Введите фамилию.";
        public const string UserInputLastName = "Введите имя.";
        public const string UserInputMidName = "Введите отчество.";
        public const string UserInputJobTitle = "Введите должность.";
        public const string UserInputJobStatus = "Введите звание.";
        public const string UserAlredyExist = "Пользователь с таким именем учетной записи уже существует.";
        public const string UserNoNameAdmin = "Имя учетной записи admin зарезервировано за администратором.";
        /// <summary>
        /// One message covers both an unknown account name and a wrong password, so a failed login
        /// does not reveal which part was wrong.
        /// </summary>
        public const string UserNoExist = "Неверное имя учетной записи или пароль.";
        public const string UserChangePasswordInfo = "Для пользователя не задан пароль. Задайте новый пароль.";
        public const string UserDelete = "Вы действительно хотите удалить пользователя?";

        /// <summary>
        /// Session texts: connected workstations, distributing students to free computers, stopping
        /// sessions or workstations, and choosing a test.
        /// </summary>
        public const string LessonNoActiveClient = "Нет подключенных компьютеров.";
        public const string LessonNoStudentDistrib = "Нет курсантов для распределения.";
        public const string LessonIsActiveStudent = "Курсанты ещё проходят тестирование. Завершите их тестирование.";
        /// <summary>
        /// This and the other texts ending in a question mark are meant as confirmations answered
        /// yes or no.
        /// </summary>
        public const string LessonStopQuestion = "Завершить сессию?";
        public const string LessonShutdownQuestion = "Удалить рабочее место?";
        public const string LessonShutdownPCPrompt = "Выключить компьютер курсанта?";
        public const string LessonIsNotConnect = "Компьютер курсанта не подключен.";
        public const string LessonSelectStudent = "Выберите курсанта.";
        public const string LessonStudentAlreadyExistInLessons = "Этот курсант уже проходит тестирование на другом компьютере.";
        public const string LessonSelectStudentForEdit = "Выберите курсанта для редактирования.";
        public const string LessonStopLesson = "Завершить тестирование курсанта?";
        public const string LessonSelectStudentMaxCountLimit = "Выбрано больше курсантов, чем свободных компьютеров.";
        public const string LessonStudentDestribNoSelect = "Не выбран ни один курсант.";
        public const string LessonSelectTest = "Выберите тест.";
        public const string LessonSelectShipOrRegion = "Выберите тип судна или район плавания.";

        /// <summary>
        /// Group texts; GroupInputDatesError states that the start date must come before the end
        /// date.
        /// </summary>
        public const string GroupInputName = "Введите наименование группы.";
        public const string GroupInputDatesError = "Укажите даты обучения группы: дата начала должна быть раньше даты окончания.";
        public const string GroupAlreadyExist = "Группа с таким наименованием уже существует.";
        public const string GroupNoDelete = "Группу нельзя удалить: ее курсанты проходят тестирование.";
        public const string GroupDeleteQuestion = "Вы действительно хотите удалить группу?";

        /// <summary>
        /// Student texts: required fields, duplicates, and edits or deletes that are blocked while
        /// testing or after an exam.
        /// </summary>
        public const string StudentInputFirstName = "Введите имя курсанта.";
        public const string StudentInputLastName = "Введите фамилию курсанта.";
        public const string StudentInputName = "Введите фамилию и имя курсанта.";
        public const string StudentInputBirthday = "Введите дату рождения курсанта.";
        /// <summary>
        /// The age limit of 16 is written into the text itself rather than formatted in.
        /// </summary>
        public const string StudentMustBeOverMinimumAge = "Курсанту должно быть не меньше 16 лет.";
        public const string StudentExist = "Такой курсант уже есть.";
        public const string StudentNoDelete = "Курсанта нельзя удалить: он проходит тестирование.";
        public const string StudentDeleteQuestion = "Вы действительно хотите удалить курсанта?";
        public const string CanNotEditHasExam = "Нельзя изменить данные курсанта, который уже сдавал экзамен.";
        public const string CanNotEditHasTest = "Нельзя изменить данные курсанта, который проходит тестирование.";
        public const string PrintStudentNoExams = "У курсанта нет результатов тестирования.";

        /// <summary>
        /// Database texts: restore confirmation, missing automatic backup folder, and the reconnect
        /// prompt after a lost connection.
        /// </summary>
        public const string DBRestoreQuestion = "Текущие данные будут заменены данными из резервной копии. Продолжить?";
        public const string DBAutoBackupNoPath = "Папка автоматического резервного копирования не найдена. Укажите ее в настройках.";
        public const string DBReconnect = "Соединение с базой данных потеряно. Подключиться снова?";

        public const string MainWindowNoCloseLessonIsStart = "Идет тестирование. Завершите занятие перед выходом.";
        /// <summary>
        /// Holds a {0} placeholder for the port number, so it must go through string.Format. Used
        /// as is, the braces appear literally.
        /// </summary>
        public const string AddressAlreadyInUseException = "Порт {0} уже занят другой программой. Укажите другой порт в настройках.";

        /// <summary>
        /// School licence texts: licence expired, and an end date that is not after the start date.
        /// </summary>
        public const string SchoolEndLicense = "Срок действия лицензии автошколы истек.";
        public const string SchoolLicenseEndIsNotCorrect = "Дата окончания лицензии должна быть позже даты ее начала.";
    }
}
