/*
 * Sets up the program's main window: it loads configuration, connects to the user database,
 * resolves the services it needs and then picks a start page by the logged-in user's type. In
 * network mode the constructor first checks the server address, asking for a new one by dialog if
 * the check fails, and then pulls instructors and students from the central server into the local
 * database. The Loaded handler starts the hosted services and OnClosing stops them. Closing and
 * restart are blocked while a lesson is running, except that a single-student lesson can be ended
 * on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using Catel.IoC;
using Catel.Services;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Controls.Admin;
using Dorleria.NetExam.Controls.Inspector;
using Dorleria.NetExam.Controls.Instructor;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.Forms;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using Dorleria.NetExam.ViewModels;
using NetExamCommonUI.Services;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using NLog;
using ReportsWebServer.SharedDTO;

namespace Dorleria.NetExam
{
	/// <summary>
	/// Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : WindowBase
	{
		private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

		public static string MainWindowTitle => Common.CommonConfiguration.ServerApplicationTitle;

		/// <summary>
		/// Starts true so the window closes normally until some other code sets CanClose to false.
		/// </summary>
		private bool _canClose = true;
		private readonly IUIVisualizerService _uiVisualizerService;
		private readonly IConnectionCheckService _connectionCheckService;
		private readonly IUserDbService _dbUserService;
		private readonly IInstructorService _instructorService;
		private readonly IRestService _restService;
		private readonly IStudentCategoryService _studentCategoryService;

		public MainWindow()
		{
			s_logger.Info("MainWindow");

			InitializeComponent();

			Title = MainWindowTitle;
			Header.Text = MainWindowTitle;

			//запускаем коннект с базой данных
			try
			{
				//инициализируем конфигурационные данные для сервера и клиента.
				DefaultConfiguration.Initialize();

				// A configured limit of zero connections is taken as a reason not to run, so the
				// application is shut down here.
				if (DefaultConfiguration.MaxConnections == 0)
				{
					Application.Current.Shutdown();

					// Returning here leaves the readonly service fields null, and none of the
					// steps below run.
					return;
				}
			}
			catch (Exception)
			{
				Application.Current.Shutdown();

				return;
			}

			s_logger.Info("_dbUserService ResolveType");
			_dbUserService = ServiceLocator.Default.ResolveType<IUserDbService>();
			// The database connection is opened before the other services are resolved, because
			// DownloadDataFromCentralServer below reads and writes through it.
			_dbUserService.Connect();

			s_logger.Info("_restService ResolveType");
			_restService = ServiceLocator.Default.ResolveType<IRestService>();

			s_logger.Info("_studentCategoryService ResolveType");
			_studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();

			s_logger.Info("_instructorService ResolveType");
			_instructorService = ServiceLocator.Default.ResolveType<IInstructorService>();

			s_logger.Info("_connectionCheckService ResolveType");
			_connectionCheckService = ServiceLocator.Default.ResolveType<IConnectionCheckService>();

			s_logger.Info("_uiVisualizerService ResolveType");
			_uiVisualizerService = ServiceLocator.Default.ResolveType<IUIVisualizerService>();

			// The order matters: the server address has to be checked or entered before the
			// download below sends its requests to it.
			SetupConnectionParameters();

			DownloadDataFromCentralServer();

			BtnRestart.Content = LocalizationService.Instance
				.GetValueOrDefault("MainWindow.Restart", "Сменить пользователя");

			//создаем фрэйм
			CreateFrame();

			//и информирем о том, кто к нам пожаловал
			TbUserInfo.Text = (_instructorService.GetCurrentUser().UserType == (int)UserTypesEnum.Admin ? LocalizationService.Instance.GetValueOrDefault("UserType.Administrator", "Администратор") : _instructorService.GetUserTypes()[_instructorService.GetCurrentUser().UserType]) + ":";
			TbUserF.Text = $"{_instructorService.GetCurrentUser().LastName}";
			// The separator is a space for every user type except the administrator, where it is
			// empty.
			TbUserSpace.Text = $"{(_instructorService.GetCurrentUser().UserType == (int)UserTypesEnum.Admin ? "" : " ")}";
			TbUserI.Text = $"{_instructorService.GetCurrentUser().FirstName} ";
			TbUserO.Text = $"{_instructorService.GetCurrentUser().MidName} ";
			TbUserNick.Text = $"({_instructorService.GetCurrentUser().Nick})";

		}

		private void SetupConnectionParameters()
		{
			// In local mode there is no central server, so there is nothing to check.
			if (!App.Current.IsNetMode())
			{
				return;
			}
			
			if (!CheckConnection())
			{
				if (!ShowServerConnectionDialog())
				{
					Application.Current.Shutdown();
				}
			}
		}

		private bool CheckConnection()
		{
			if (string.IsNullOrEmpty(ServiceSettings.Current.NetServerAddress) || !Uri.TryCreate(ServiceSettings.Current.NetServerAddress, UriKind.Absolute, out var uri))
			{
				return false;
			}
			
			var result = _connectionCheckService.TryConnect(uri.Host, uri.Port);

			return result.Status == NetExamCommonUI.Enums.EStatusConnection.OK;
		}

		private bool ShowServerConnectionDialog()
		{
			s_logger.Trace("Setup Connection");
			
			var serverConnectionViewModel = new ServerConnectionViewModel(_connectionCheckService);

			// The dialog result is a nullable bool, and a dialog closed without a result counts as
			// false.
			return _uiVisualizerService.ShowDialog(serverConnectionViewModel).GetValueOrDefault();
		}

		private void DownloadDataFromCentralServer()
		{
			if (!App.Current.IsNetMode())
			{
				return;
			}

			s_logger.Debug("DownloadDataFromCentralServer");

			try
			{
				// This fixed id is used both to find or create the enterprise group and as the
				// group id in every instructor link and student record written below.
				var groupSubdivisionId = Guid.Parse("{8893A5C3-24DF-4851-9C17-3142E9CAF962}");

				// Это подгруппа для инструкторов предприятия
				var subdivisionName = Common.Language.Instance.Get("Subdivision", "Предприятие");
				// A group matching either the fixed id or the localized name is reused, so no
				// duplicate is created when it already exists under that name.
				var enterpriseGroup = _dbUserService.SelectGroups()
					?.FirstOrDefault(bdg => bdg.Id == groupSubdivisionId || bdg.Name == subdivisionName);

				if (enterpriseGroup == null)
				{
					enterpriseGroup = _dbUserService.CreateGroup();
					enterpriseGroup.Id = groupSubdivisionId;
					enterpriseGroup.Created = DateTime.Now;
					enterpriseGroup.FromDate = DateTime.Now;
					enterpriseGroup.ToDate = DateTime.Parse("01.01.2200");
					enterpriseGroup.IsArchive = false;
					enterpriseGroup.Name = subdivisionName;

					_dbUserService.AddGroup(enterpriseGroup);
				}

				// The list stays empty when the instructor request fails, so the linking step
				// below then does nothing.
				IList<InstructorData> instructorList = new List<InstructorData>();

				var responseInstructors = _restService.SendGetRequest(ServiceSettings.Current.NetServerAddress + "/users/instructorlist");

				if (responseInstructors.StatusCode == System.Net.HttpStatusCode.OK)
				{
					instructorList = JsonConvert.DeserializeObject<IList<InstructorData>>(responseInstructors.Data);

					//Удаляем инструкторов которых нет в ответе
					var instructorsListAnswerIds = instructorList.Select(s => s.Id).ToList();
					// Local instructors missing from the server's list are deleted outright.
					// Students, by contrast, are only archived.
					_dbUserService.SelectInstructors()
						?.Where(w => !instructorsListAnswerIds.Contains(w.Id))
						.ForEach(i =>
						{
							_dbUserService.RemoveInstructor(i.Id);
						});

					// The local list is reread after the removals. Each server instructor is then
					// matched by id, and a new record is added when none matches.
					var instructorListLocal = _dbUserService.SelectInstructors().ToList();
					instructorList.ForEach(i =>
					{
						var instructor = instructorListLocal.FirstOrDefault(bdi => bdi.Id == i.Id);

						if (instructor == null)
						{
							instructor = _instructorService.CreateInstructor();
							instructor.Id = i.Id;
							_instructorService.AddInstructor(instructor);
						}

						// Names and login are copied on every sync, so server-side edits overwrite
						// local values for both new and existing instructors.
						instructor.FirstName = i.FirstName;
						instructor.MidName = i.MidName;
						instructor.LastName = i.LastName;
						instructor.Nick = i.Login;
					});
				}
				else
				{
					s_logger.Error("request for instructorlist failed, Error:  {0}", responseInstructors.StatusCode);
				}

				instructorList.ForEach(ins =>
				{
					// One link per instructor and the fixed group is kept. An existing link is
					// reused, so repeated syncs do not duplicate it.
					var instructors = _dbUserService.SelectInstructorsToGroupsLinks()
						?.FirstOrDefault(itl => itl.InstructorsId == ins.Id && itl.GroupsId == groupSubdivisionId);

					if (instructors == null)
					{
						instructors = _dbUserService.CreateInstructorsToGroupsLinks();
						instructors.Id = Guid.NewGuid();
						instructors.GroupsId = groupSubdivisionId;
						instructors.InstructorsId = ins.Id;

						_dbUserService.AddInstructorToGroupLink(instructors);
					}
				});

				var responseStudent = _restService.SendGetRequest(ServiceSettings.Current.NetServerAddress + "/users/userlist");

				if (responseStudent.StatusCode == System.Net.HttpStatusCode.OK)
				{
					var studentList = 
						JsonConvert.DeserializeObject<IList<DriverData>>(responseStudent.Data);

					var studentsListIds = studentList.Select(s => s.Id).ToList();
					// Only active local students absent from the server response are collected,
					// and they are then archived rather than removed.
					var otherStudentsId = _dbUserService.SelectStudents()
						.Where(w => !w.IsArchive && !studentsListIds.Contains(w.Id))
						.Select(s => s.Id).ToList();

					_dbUserService.SelectStudents()
						.Where(w => otherStudentsId.Contains(w.Id))
						.ForEach(g => g.IsArchive = true);

					studentList.ForEach(s =>
					{
						// The student set is queried again for each server student, so records
						// added earlier in this loop are found by later iterations.
						var student = _dbUserService.SelectStudents()
							?.FirstOrDefault(bdi => bdi.Id == s.Id);

						if (student == null)
						{
							student = _dbUserService.CreateStudent();
							student.Id = s.Id;

							_dbUserService.AddStudent(student);
						}

						student.FirstName = s.FirstName;
						student.MidName = s.MidName;
						student.LastName = s.LastName;
						// An unset date has year 1 (DateTime.MinValue), so it becomes null instead
						// of a date of birth. Real dates are converted to local time.
						student.Birthday = s.BirthDay.Year > 1 ? s.BirthDay.ToLocalTime() : (DateTime?)null;
						student.GroupId = groupSubdivisionId;

						// The server's training category is matched against the category values,
						// and the matching key is stored on the student.
						var category = _studentCategoryService.GetStudentCategories().FirstOrDefault(c => c.Value == s.TrainingCategory);

						// If nothing matched, the pair returned by FirstOrDefault has a null
						// Value, and the student keeps its previous category type.
						if (category.Value != null)
						{
							student.CategoryType = category.Key;
						}
					});
				}
				else
				{
					s_logger.Error("request for studentlist failed, Error: {0}", responseStudent.StatusCode);
				}

				// All additions, updates and archive flags from both lists are saved in a single
				// call at the end.
				_dbUserService.SaveChanges();
			}
			catch (Exception e)
			{
				// Errors are only logged, so startup goes on with whatever data the local database
				// already holds.
				s_logger.Error(e);
			}
		}
		///создание фрэйма и управлением контролами
		private void CreateFrame()
		{
			// If the user type matches none of the three cases, page stays null when it is passed
			// to Navigate.
			Page page = null;

			//получаем тип пользователя
			switch (_instructorService.GetCurrentUserType())
			{
				//если это администратор - открываем страницу администратора (AdminPage.xaml)
				case UserTypesEnum.Admin:
					page = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<AdminPage>();
					break;

				//если это инспектор
				case UserTypesEnum.Inspector:
					page = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<InspectorPage>();
					break;

				//если это мастер
				case UserTypesEnum.Instructor:
					page = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<InstructorPage>();
					break;
			}

			MainFrame.Navigate(page);
		}

		//страница получает модель представления, которую MainWindowViewModel создала для типа пользователя
		private void MainFrame_Navigated(object sender, NavigationEventArgs e)
		{
			(e.Content as FrameworkElement).Do(page => page.DataContext = (DataContext as MainWindowViewModel)?.CurrentViewModel);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// The services hosted by this application are started once the window has loaded,
				// using the configured root path.
				NetExamService.ServiceManager.StartServices(ServiceSettings.Current.ServiceRootPath);
			}
			catch (AddressAlreadyInUseException)
			{
				// A port that is already taken is reported with the configured port number, and
				// the window stays open.
				MsgWindow.Show(string.Format(MessageText.AddressAlreadyInUseException, ServiceSettings.Current.Port));
			}
		}

		//КНОПКА ПЕРЕЗАГРУЗКИ
		private static Mutex restartMutex;

		/// <summary>
		/// Asks for confirmation, closes this window through the normal closing handlers and, only
		/// if the close went through, starts a new copy of the executable.
		/// </summary>
		private void BtnRestart_Click(object sender, RoutedEventArgs e)
		{
			//если запущено занятие, то перезагрузка невозможна
			if (TestControl.Current != null && TestControl.Current.IsStart && TestControl.Current.LessonControlType != LessonControlType.Single)
			{
				MsgWindow.Show(MessageText.MainWindowNoCloseLessonIsStart);

				// The selected tab is switched on the inspector or instructor page, using indexes
				// 0 and 1 respectively.
				if (MainFrame.Content is InspectorPage)
				{
					(MainFrame.Content as InspectorPage).tcMain.SelectedIndex = 0;
				}
				else if (MainFrame.Content is InstructorPage)
				{
					(MainFrame.Content as InstructorPage).tcMain.SelectedIndex = 1;
				}

				return;
			}
			//если кнопка "Да" нажата в сообщении Msg, то...
			if (MsgWindow.Show(MessageText.DBReconnect, "", MsgWindowType.OKCancel) == true)
			{
				// Close runs Window_Closing and OnClosing, and IsClosing becomes true only when
				// OnClosing was not cancelled, so a refused close means no restart.
				Close();
				//заускаем зановов
				if (App.Current.IsClosing)
				{
					//обнуляем заголовок
					Title = String.Empty;
					//определяем исполняемый файл
					string fileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
					//стартуем
					restartMutex = new Mutex(true, "RenleViaNetExamRestartMutex");
					// The mutex is created already owned and kept in a static field before the new
					// process starts with the "--noDuplicateCheck" argument.
					Process.Start(fileName, "--noDuplicateCheck");
				}
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// The base call comes first, so a cancellation made there is seen before any services
			// are stopped.
			base.OnClosing(e);

			if (!e.Cancel)
			{
				try
				{
					// Setting this flag tells BtnRestart_Click that the close really happened.
					App.Current.IsClosing = true;
					ProgressForm.ShowProgress(LocalizationService.Instance.GetValueOrDefault("MainWindow.Closing", "Завершение работы..."));
					// Any error while stopping the services is swallowed, and the finally block
					// always closes the progress window.
					NetExamService.ServiceManager.StopServices();
				}
				catch
				{
				}
				finally
				{
					ProgressForm.CloseProgress();
				}
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			//если закрывать нельзя, то...
			if (!CanClose)
			{
				// CanClose set to false blocks every close, including the one started by the
				// restart button.
				e.Cancel = true; //прерываемся...

				return;
			}

			if ((TestControl.Current != null) && TestControl.Current.IsStart)
			{
				if (TestControl.Current.LessonControlType == LessonControlType.Single)
				{
					// In a single-student lesson the window closes only if EndSession reports that
					// the session was ended.
					if (!TestControl.Current.EndSession()) //и если занятие не закончили
						e.Cancel = true; //отменяем закрытие
				}
				else
				{
					MsgWindow.Show(MessageText.MainWindowNoCloseLessonIsStart);

					if (MainFrame.Content is InspectorPage)
					{
						(MainFrame.Content as InspectorPage).tcMain.SelectedIndex = 0;
					}
					else if (MainFrame.Content is InstructorPage)
					{
						(MainFrame.Content as InstructorPage).tcMain.SelectedIndex = 1;
					}

					// Any other running lesson type always cancels the close after showing the
					// message and switching the tab.
					e.Cancel = true;
				}
			}
		}

		//По этой кнопке мы закрываем окно
		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btn_min_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void BtnMaxNormal_Click(object sender, RoutedEventArgs e)
		{
			var check = sender as ToggleButton;
			// A checked toggle means "restore": checked gives Normal, and unchecked or a missing
			// sender gives Maximized.
			WindowState = check.Return(x => x.IsChecked) == true ? WindowState.Normal : WindowState.Maximized;
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// This keeps the toggle in step with the window state when the window is resized by
			// other means, such as dragging or double-clicking the title bar.
			BtnMaxNormal.IsChecked = WindowState == WindowState.Normal;
		}

		#region Просмотр справки

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			//создадим процесс для запуска хелпа
			var process = new Process();

			try
			{
				//При запуске .exe или документа с помощью команды Process.Start() UseShellExecute должно иметь значение true;
				//по умолчанию установлено значение true для .NET Framework, а false для .NET Core.
				//Минимальная версия .NET Core этого требует является 3.0
				process.StartInfo.UseShellExecute = true;
				// The help file is looked up in the process's current directory, which can differ
				// from the executable's folder.
				process.StartInfo.FileName = Environment.CurrentDirectory + "\\help.chm";
				process.StartInfo.CreateNoWindow = true;
				process.Start();
			}
			catch
			{
				// Any failure to start the help process is reported as a missing help file.
				MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("MainWindow.HelpFileNotFound", "Файл справки не найден"));
			}
		}

		#endregion

		private void Window_Activated(object sender, EventArgs e)
		{
			// The window is fitted to the screen again each time it is activated.
			FitToScreen();
		}

		#region Properties

		/// <summary>
		/// Read by Window_Closing. Setting it to false prevents the window from closing at all.
		/// </summary>
		public bool CanClose
		{
			get { return _canClose; }
			set { _canClose = value; }
		}

		#endregion
	}
}
