/*
 * Edits one student record in a group, or builds a new one when no student is passed in, through
 * Catel properties mapped explicitly onto a StudentModel. The constructor fills these properties
 * with validation suspended. Saving validates the fields and business rules, copies the edited
 * values into the model, rejects duplicates, numbers new students, then adds or updates them
 * through the student control model. Setting IsExpanded to false runs a callback that discards
 * edits, and saving also ends that way. The delete and report commands check the test list and the
 * exam services before they act.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Catel.Collections;
using Catel.MVVM;
using Catel.Data;
using Dorleria.Toolkit.Localization;
using NLog;

namespace Dorleria.NetExam.ViewModels
{
	public class StudentViewModel : ViewModelBase
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Group that fresh StudentModel instances are created for, and whose active students set
		/// the next Code for a new student.
		/// </summary>
		private readonly Guid                  _groupId;
		private readonly StudentControlModel   _studentControlModel;
		private readonly IGroupService         _groupService;
		private readonly IInstructorService    _instructorService;
		private readonly IExamService          _examService;
		private readonly IExamStudentService   _examStudentService;
		private readonly IMsgWindowService     _msgWindowService;
		private readonly ILocalizationService  _localizationService;

		/// <summary>
		/// Its TestList links tests to students; a match blocks editing in ValidateBusinessRules
		/// and deletion in DeleteStudent.
		/// </summary>
		private readonly TestControlModel     _testControlModel;
		/// <summary>
		/// Full years of age below which YoungerThanMinimumAge reports a Birthday error.
		/// </summary>
		private const    Int32                MinimumAge = 16;

		#region Constructors

		/// <summary>
		/// Leaves every service field null, which is why ValidateBusinessRules returns early when
		/// any of its services is missing.
		/// </summary>
		protected StudentViewModel()
		{
		}

		public StudentViewModel(
			StudentModel          student,
			Guid                  groupId,
			IProductConfiguration productConfiguration,
			StudentControlModel   studentControlModel,
			IGroupService         groupService,
			IInstructorService    instructorService,
			IExamService          examService,
			IExamStudentService   examStudentService,
			IMsgWindowService     msgWindowService,
			ILocalizationService  localizationService,
			TestControlModel      testControlModel
			)
			: base(false, false, false)
		{
			// Held true while the constructor assigns properties, so those assignments do not
			// trigger validation; it is cleared at the end.
			SuspendValidation = true;
			_groupId                 = groupId;
			_studentControlModel     = studentControlModel;
			_groupService            = groupService;
			_instructorService       = instructorService;
			_examService             = examService;
			_examStudentService      = examStudentService;
			_msgWindowService        = msgWindowService;
			_localizationService     = localizationService;
			_testControlModel        = testControlModel;

			// Worked out before Student is assigned, so a null argument selects add mode; the null
			// Student is then replaced by a new one for the group.
			IsAddStudent 				= student==null;
			Student = student;
			ProductConfiguration		= productConfiguration;
			// The organization names are copied once here and are not reloaded later.
			OrganizationList            = new FastObservableCollection<string>(studentControlModel.GetDocumentOrganizations());

			if (IsAddStudent)
				Student = studentControlModel.NewStudent(groupId);
			SuspendValidation = false;
		}

		#endregion

		public override string Title
		{
			get { return "Student view model."; }
		}

		/// <summary>
		/// Gets or sets the IsAdd value.
		/// </summary>
		public bool IsAddStudent
		{
			get { return GetValue<bool>(IsAddStudentProperty); }
			set { SetValue(IsAddStudentProperty, value); }
		}

		/// <summary>
		/// With no default given, a bool property starts as false, the edit mode.
		/// </summary>
		public static readonly PropertyData IsAddStudentProperty = RegisterProperty("IsAddStudent", typeof(bool), null);

		/// <summary>
		/// Gets the Name property value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string Name
		{
			get { return GetValue<string>(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		/// <summary>
		/// Explicit mode means that edits to this and the other mapped properties stay in the view
		/// model and reach Student only when UpdateExplicitViewModelToModelMappings runs in
		/// SaveStudent.
		/// </summary>
		public static readonly PropertyData NameProperty = RegisterProperty("Name", typeof(string), null);

		/// <summary>
		/// Gets the Student property value.
		/// </summary>
		[Model]
		public StudentModel Student
		{
			get { return GetValue<StudentModel>(StudentProperty); }
			// The setter is protected; inside the class Student is replaced in add mode after a
			// save or a cancel, and the mapped properties then follow the new model.
			protected set { SetValue(StudentProperty, value); }
		}

		public static readonly PropertyData StudentProperty = RegisterProperty("Student", typeof(StudentModel), null);

		/// <summary>
		/// Gets or sets the LastName value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string LastName
		{
			get { return GetValue<string>(LastNameProperty); }
			set { SetValue(LastNameProperty, value); }
		}

		public static readonly PropertyData LastNameProperty = RegisterProperty("LastName", typeof(string), null);

		/// <summary>
		/// Gets or sets the FirstName value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string FirstName
		{
			get { return GetValue<string>(FirstNameProperty); }
			set { SetValue(FirstNameProperty, value); }
		}

		public static readonly PropertyData FirstNameProperty = RegisterProperty("FirstName", typeof(string), null);

		/// <summary>
		/// Gets or sets the MidName value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string MidName
		{
			get { return GetValue<string>(MidNameProperty); }
			set { SetValue(MidNameProperty, value); }
		}

		public static readonly PropertyData MidNameProperty = RegisterProperty("MidName", typeof(string), null);

		/// <summary>
		/// Gets or sets the Birthday value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public DateTime? Birthday
		{
			get { return GetValue<DateTime?>(BirthdayProperty); }
			set { SetValue(BirthdayProperty, value); }
		}

		/// <summary>
		/// The change callback only logs the new value; the age rule is checked in ValidateFields.
		/// </summary>
		public static readonly PropertyData BirthdayProperty = RegisterProperty("Birthday", typeof(DateTime?), null,
			(sender, args) =>
			{
				if (sender as StudentViewModel == null)
					return;
				Logger.Debug(string.Format("Birthday = {0}", args.NewValue));
			});

		/// <summary>
		/// Gets or sets the DocSerial value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string DocSerial
		{
			get { return GetValue<string>(DocSerialProperty); }
			set { SetValue(DocSerialProperty, value); }
		}

		public static readonly PropertyData DocSerialProperty = RegisterProperty("DocSerial", typeof(string), null);

		/// <summary>
		/// Gets or sets the DocNum value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string DocNumber
		{
			get { return GetValue<string>(DocNumberProperty); }
			set { SetValue(DocNumberProperty, value); }
		}

		public static readonly PropertyData DocNumberProperty = RegisterProperty("DocNumber", typeof(string), null);

		/// <summary>
		/// Gets or sets the DocDt value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public DateTime? DocDt
		{
			get { return GetValue<DateTime?>(DocDtProperty); }
			set { SetValue(DocDtProperty, value); }
		}

		public static readonly PropertyData DocDtProperty = RegisterProperty("DocDt", typeof(DateTime?), null);

		/// <summary>
		/// Gets or sets the DocOrg value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string DocOrg
		{
			get { return GetValue<string>(DocOrgProperty); }
			set { SetValue(DocOrgProperty, value); }
		}

		public static readonly PropertyData DocOrgProperty = RegisterProperty("DocOrg", typeof(string), null);

		/// <summary>
		/// Gets or sets the GroupId value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public Guid GroupId
		{
			get { return GetValue<Guid>(GroupIdProperty); }
			set { SetValue(GroupIdProperty, value); }
		}

		/// <summary>
		/// Mapped from the student itself and can differ from _groupId, which is fixed by the
		/// constructor argument.
		/// </summary>
		public static readonly PropertyData GroupIdProperty = RegisterProperty("GroupId", typeof(Guid), null);

		/// <summary>
		/// Gets or sets the CategoryType value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public int CategoryType
		{
			get { return GetValue<int>(CategoryTypeProperty); }
			set { SetValue(CategoryTypeProperty, value); }
		}

		public static readonly PropertyData CategoryTypeProperty = RegisterProperty("CategoryType", typeof(int), null);

		/// <summary>
		/// Gets or sets the CardNumber value.
		/// </summary>
		[ViewModelToModel("Student", Mode = ViewModelToModelMode.Explicit)]
		public string CardNumber
		{
			get { return GetValue<string>(CardNumberProperty); }
			set { SetValue(CardNumberProperty, value); }
		}

		public static readonly PropertyData CardNumberProperty = RegisterProperty("CardNumber", typeof(string), null);

		/// <summary>
		/// Конфигурация продукта с набором описаний документов
		/// </summary>
		public IProductConfiguration ProductConfiguration
		{
			get { return GetValue<IProductConfiguration>(ProductConfigurationProperty); }
			set { SetValue(ProductConfigurationProperty, value); }
		}

		public static readonly PropertyData ProductConfigurationProperty = RegisterProperty("ProductConfiguration", typeof(IProductConfiguration), null);

		public FastObservableCollection<string> OrganizationList
		{
			get { return GetValue<FastObservableCollection<string>>(OrganizationListProperty); }
			set { SetValue(OrganizationListProperty, value); }
		}

		public static readonly PropertyData OrganizationListProperty = RegisterProperty("OrganizationList", typeof(FastObservableCollection<string>), null);

		public bool IsExpanded
		{
			get { return GetValue<bool>(IsExpandedProperty); }
			set { SetValue(IsExpandedProperty, value); }
		}

		/// <summary>
		/// Collapsing the panel is how edits are dropped: a change to false runs CancelStudentImpl,
		/// both from the cancel command and at the end of a save.
		/// </summary>
		public static readonly PropertyData IsExpandedProperty = RegisterProperty("IsExpanded", typeof(bool), false,
			(sender, args) =>
			{
				var viewModel = sender as StudentViewModel;
				if (viewModel == null)
					return;
				if (!viewModel.IsExpanded)
					viewModel.CancelStudentImpl();
			});

		/// <summary>
		/// Нужен для выполнения в методе обратного вызова Catel (см, автоматическое именование метода по ссылке на свойство)
		/// Иначе студент после простановки выбора галочкой при отмене операции остается ОТМЕЧЕНЫМ
		/// </summary>
		private void CancelStudentImpl()
		{
			// In add mode the typed values are dropped by swapping in a fresh StudentModel; in
			// edit mode a Student change notice is raised instead, and the explicit mappings mean
			// the model itself was never touched.
			if (IsAddStudent)
				Student = _studentControlModel.NewStudent(_groupId);
			else
				RaisePropertyChanged(() => Student);
            // Not awaited, so control returns before the cancel finishes.
            CancelViewModelAsync();
		}
		/// <summary>
		/// Gets or sets the IsChecked value.
		/// </summary>
		public bool IsChecked
		{
			get { return GetValue<bool>(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		public static readonly PropertyData IsCheckedProperty = RegisterProperty("IsChecked", typeof(bool), null);

		#region Commands

		#region SaveStudentCommand

		public Command SaveStudentCommand
		{
			// Built lazily on first access and then reused.
			get { return _saveStudentCommand ?? (_saveStudentCommand = new Command(SaveStudent, null, "SaveStudent")); }
		}

		private Command _saveStudentCommand;

		protected override void ValidateFields(List<IFieldValidationResult> validationResults)
		{
			// Each failed rule adds its own error. With a null Birthday the age check returns
			// false, so Birthday gets at most one error.
			if (string.IsNullOrWhiteSpace(FirstName))
				validationResults.Add(FieldValidationResult.CreateError(FirstNameProperty, MessageText.StudentInputFirstName)); 
			if (string.IsNullOrWhiteSpace(LastName)) 
				validationResults.Add(FieldValidationResult.CreateError(LastNameProperty, MessageText.StudentInputLastName));
			if (Birthday == null)
				validationResults.Add(FieldValidationResult.CreateError(BirthdayProperty, MessageText.StudentInputBirthday));
			if (YoungerThanMinimumAge()) 
				validationResults.Add(FieldValidationResult.CreateError(BirthdayProperty, MessageText.StudentMustBeOverMinimumAge));
		}

		protected override void ValidateBusinessRules(List<IBusinessRuleValidationResult> validationResults)
		{
			// Skips these rules when the instance came from the parameterless constructor and has
			// no services.
			if (_studentControlModel == null || _testControlModel == null || _examService == null) return;
			//редактирован существующий курсант, который уже экзаменовался
			if (_studentControlModel.HaveStudent(Student.Id) && _examService.HasExamArchive(Student.Id))
				validationResults.Add(BusinessRuleValidationResult.CreateError(MessageText.CanNotEditHasExam));

			//изменения в групповых тестах, которые используются в конкретных экзаменах
			if (_testControlModel.TestList.Any(t => t.StudentModel != null && t.StudentModel.Id == Student.Id))
				validationResults.Add(BusinessRuleValidationResult.CreateError(MessageText.CanNotEditHasTest));
		}

		private void SaveStudent()
		{
			Logger.Info("Сохранить");
			// Runs both field and business rule validation; only the first error is shown to the
			// user, and the method then returns without saving.
			Validate(true);
			if (GetValidationContext().HasErrors)
			{
				IValidationResult error = GetValidationContext().GetErrors().First();

				var fieldValidationResult = error as FieldValidationResult;
				if (fieldValidationResult != null)
				{
					RaisePropertyChanged(() => fieldValidationResult.PropertyName);
				}
				_msgWindowService.Show(error.Message, "", MsgWindowType.Warning);
				return;
			}
			// Copies the edited values into Student before the duplicate check, so that check sees
			// the new values rather than the stored ones.
			UpdateExplicitViewModelToModelMappings();

			// On a duplicate the method stops before saving, but the mapped values have already
			// been written into Student.
			if (_studentControlModel.FindStudentDublicateByStudent(Student))
			{
				_msgWindowService.Show(MessageText.StudentExist, "", MsgWindowType.Warning);
				RaisePropertyChanged(() => CategoryType);
				return;
			}

			// A new student gets one more than the highest Code among the group's active students.
			// For example, codes 1, 2 and 5 give 6, and an empty group gives 1. An existing
			// student keeps its Code.
			var _buffList = _studentControlModel.GetActiveStudentsByGroupId(_groupId).ToList();
			if (!_studentControlModel.HaveStudent(Student.Id))
				Student.Code = _buffList.Any() ? _buffList.Select(s => s.Code).Max() + 1 : 1;

			// HaveStudent decides between inserting a new record and updating an existing one.
			if (!_studentControlModel.HaveStudent(Student.Id))
				_studentControlModel.AddStudent(Student);
			else
				_studentControlModel.SaveStudent(Student);

			// In add mode a fresh blank student is prepared for the next entry.
			if (IsAddStudent)
				Student = _studentControlModel.NewStudent(_groupId);

			// SaveViewModelAsync is not awaited. Setting IsExpanded to false then runs the
			// callback, so CancelStudentImpl follows every save that changes IsExpanded and, in
			// add mode, replaces Student once more.
			SaveViewModelAsync();
			IsExpanded = false;
		}

		#endregion SaveStudentCommand

		#region CancelStudentCommand

		public Command CancelStudentCommand
		{
			get { return _cancelStudentCommand ?? (_cancelStudentCommand = new Command(CancelStudent)); }
		}
		private Command _cancelStudentCommand;

		private void CancelStudent()
		{
			Logger.Info("Отменить");
			IsExpanded = false;	// Иинициирует метод обратного вызова
		}

		#endregion CancelStudentCommand

		#region DeleteStudentCommand

		public Command DeleteStudentCommand
		{
			get { return _deleteStudentCommand ?? (_deleteStudentCommand = new Command(DeleteStudent, null, "DeleteStudent")); }
		}
		private Command _deleteStudentCommand;

		private void DeleteStudent()
		{
			Logger.Info("Удалить курсанта");
			Logger.Debug("DeleteStudent {student}", Student);
			StudentModel student = Student;
			if (student != null)
			{
				// The test check runs only when the student belongs to the current group or no
				// current group is set; otherwise the flow goes straight to the confirmation
				// prompt.
				if (student.GroupId == _groupService.GetCurrentGroupId() || _groupService.GetCurrentGroupId() == null)
				{
					//Если курсант есть хоть в одной экзаменационной сессии (полной или упрощенной), показываем сообщение о том что она есть и его нельзя удалить
					if (_testControlModel.TestList.Any(t => t.StudentModel?.Id == Student.Id))
					{
						_msgWindowService.Show(MessageText.StudentNoDelete, "", MsgWindowType.Warning);
						return;
					}
				}
				// The dialog result is compared with true, so a cancel or a null result leaves the
				// student in place.
				if (_msgWindowService.Show(MessageText.StudentDeleteQuestion, "", MsgWindowType.OkCancel) == true)
				{
					_studentControlModel.RemoveStudent(student);
				}
			}
		}

		#endregion DeleteStudentCommand

		#region ReportCommand

		public Command ReportCommand
		{
			get { return _reportCommand ?? (_reportCommand = new Command(Report)); }
		}
		private Command _reportCommand;

		private void Report()
		{
			StudentModel selectedStudent = Student;
			// Stops with a warning when the current instructor has no exam records for the
			// selected student.
			if (!_examStudentService.GetExamStudentsByStudentAndInstructorId(selectedStudent.Id, _instructorService.GetCurrentUser().Id).Any())
			{
				_msgWindowService.Show(MessageText.PrintStudentNoExams, "", MsgWindowType.Warning);
				return;
			}
			List<StudentModel> allStudents;
			try
			{
				// A waiting window stays open while the data is gathered; the finally block closes
				// it even when a service call throws.
				_msgWindowService.Show(
				                       _localizationService.GetValueOrDefault("StudentContainer.PleaseWait", "Пожалуйста, подождите..."),
				                       _localizationService.GetValueOrDefault("StudentContainer.ShowReport", "Отображаю тест..."),
				                       MsgWindowType.Waiting);
				List<StudentModel> studentList = _studentControlModel.StudentCollection.ToList();
				IEnumerable<Guid> studentIds = studentList.Select(s => s.Id);
				// Collects the ids of all exams of the current instructor, then the students who
				// appear in those exams. The list is filtered down to them: of students A, B and
				// C, where only B sat one of these exams, allStudents holds only B.
				var examIdsHash = new HashSet<Guid>(_examService.GetExamsByUserId(_instructorService.GetCurrentUser().Id).Select(s => s.Id));
				var instructorStudentsIdHash = new HashSet<Guid>(_examStudentService.GetExamStudentsByExamIdsAndStudentIds(examIdsHash, studentIds).Select(item => item.StudentId));
				allStudents = studentList.Where(item => instructorStudentsIdHash.Contains(item.Id)).ToList();
			}
			finally
			{
				_msgWindowService.Close();
			}

			// Runs after the waiting window has closed, passing the selected student together with
			// the filtered list.
			_studentControlModel.PrintDialogShow(selectedStudent, allStudents);
		}

		#endregion ReportCommand

		#endregion Commands

		/// <summary>
		/// Проверяет что курсант младше минимально допустимого возраста (16 лет)
		/// </summary>
		private Boolean YoungerThanMinimumAge()
		{
			if (Birthday != null)
			{
				// The year difference is lowered by one when this year's birthday is still ahead.
				// For someone born in September of year Y and checked in March of Y+16, the
				// difference is 16, but the birthday is later than now minus 16 years, so the age
				// becomes 15 and the result is true.
				int age = DateTime.Now.Year - Birthday.Value.Year;
				if (Birthday.Value > DateTime.Now.AddYears(-age)) 
					age--;
				if (age < MinimumAge) return true;
			}
			// A missing Birthday returns false here; the separate required-field rule reports it
			// instead.
			return false;
		}
	}
}
