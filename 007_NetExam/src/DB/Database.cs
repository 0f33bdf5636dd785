/*
 * Central static access point for the exam client's local data. It caches school info and ticket
 * categories fetched through injected services, supplies localized category titles, and maps
 * theory articles to service contracts. It also backs up and restores the user and user-theory
 * SQLite files. Each service setter invalidates the cache built on that service. The event
 * aggregator setter moves the login and logout subscriptions so the school cache is refreshed on
 * both events. Backup writes both files into a gzip-compressed tar archive. Restore reads that
 * format first and falls back to a single gzip-compressed database, converting old .sdf files with
 * an external migrator before they replace the live files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.NetExam;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Microsoft.Practices.Unity;
using NetExam.Events;
using NetExam.Forms;
using NetExam.Forms.ViewModels;
using NetExam.Settings;
using NetExam.Theory;
using NetExam.Theory.Entities;
using SharedNetExam;
using NetExamClient.NetExamSrvClient;
using Dorleria.Toolkit.Patterns.EventAggregator;
using ICSharpCode.SharpZipLib.Tar;
using ProductEdition = SharedNetExam.ProductEdition;

namespace NetExam.DB
{
	public static class Database
	{
		public const string DefaultDBName = "database.sqlite3";
		public const string DefaultUserTheoryDBName = "UserTheoryDB.sqlite3";
		public const string DefaultOfficialTicketsDBName = "Tickets.sqlite3";

		private static IEventAggregator _eventAggregator;
		private static ISchoolService _schoolService;
		private static IOfficialTicketsService _officialTicketsService;
     

        /// <summary>
        /// Setting a different service marks the cached school info invalid, so it is not served
        /// from the previous service.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
		public static ISchoolService SchoolService
		{
			get { return _schoolService; }
			set
			{
				if (_schoolService != value)
				{
					_schoolService = value;
					_schoolInfo.InvalidateValue();
				}
			}
		}

		/// <summary>
		/// A new tickets service invalidates the cached category that was looked up by name through
		/// the old one.
		/// </summary>
		[Microsoft.Practices.Unity.Dependency]
		public static IOfficialTicketsService OfficialTicketsService
		{
			get { return _officialTicketsService; }
			set
			{
				if (_officialTicketsService != value)
				{
					_officialTicketsService = value;
					_ticketCategory.InvalidateValue();
				}
			}
		}
		
				
		/// <summary>
		/// The setter is synchronized, so concurrent assignments are serialized.
		/// </summary>
		[Microsoft.Practices.Unity.Dependency]
		public static IEventAggregator EventAggregator
		{
			get { return _eventAggregator; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (_eventAggregator != value)
				{
					// The handlers are detached from the old aggregator before the field changes.
					// Without this, the old aggregator would keep calling them, and reassignments
					// would pile up subscriptions.
					_eventAggregator.Do(x =>
					{
						x.GetEvent<UserLoggedInEvent>().Unsubscribe(OnUserLoggedIn);
						x.GetEvent<UserLoggedOutEvent>().Unsubscribe(OnUserLoggedOut);
					});

					_eventAggregator = value;

					_eventAggregator.Do(x =>
					{
						x.GetEvent<UserLoggedInEvent>().Subscribe(OnUserLoggedIn);
						x.GetEvent<UserLoggedOutEvent>().Subscribe(OnUserLoggedOut);
					});
				}
			}
		}

		#region School
		/// <summary>
		/// The school info is built on first use from SchoolService. It is invalidated when that
		/// service is replaced and on every login or logout.
		/// </summary>
		private static readonly LazyEx<School> _schoolInfo = new LazyEx<School>(() => SchoolService.GetSchoolInfo());

		/// <summary>
		/// Holds the first category whose Name equals the literal, or null if the service lists
		/// none with that name.
		/// </summary>
		private static readonly LazyEx<TicketCategory> _ticketCategory =
		new LazyEx<TicketCategory>(() =>
						OfficialTicketsService.GetCategoryList().FirstOrDefault(tc => tc.Name == "Экскаватор"));

		/// <summary>
		/// Holds the category whose Id is TicketCategories.NONE, or null if none matches. Unlike
		/// the two fields above, nothing in this class invalidates it.
		/// </summary>
		private static readonly Lazy<TicketCategory> _ticketCategoryNone =
		new LazyEx<TicketCategory>(
				() => OfficialTicketsService.GetCategoryList().FirstOrDefault(tc => tc.Id == TicketCategories.NONE));

		static void OnUserLoggedIn(Instructor user)
		{
			_schoolInfo.InvalidateValue();
		}

		static void OnUserLoggedOut()
		{
			_schoolInfo.InvalidateValue();
		}

		public static School SchoolInfo
		{
			get { return _schoolInfo.Value; }
		}
		#endregion

		#region TheoryCategoryTitle
		static readonly string s_standardTheoryTitle =
			Language.Instance.Get("TheoryAppoinmentForm.Standard", "Базовый материал");

		static readonly string s_userGeneratedTheoryTitle =
			Language.Instance.Get("TheoryAppoinmentForm.UserGenerated", "Мой материал");

		static readonly string s_opopsTheoryTitle =
			Language.Instance.Get("TheoryAppoinmentForm.Opops", "Правила безопасности ОПО, на которых используются ПС");
		#endregion

		#region TestCategoriesTitles
		/// <summary>
		/// Titles are looked up by localization key, each paired with a fallback text.
		/// </summary>
		public static readonly string[] TestCategoriesTitles =
		{
			Language.Instance.Get("TestAppoinmentForm.Standard", "\u0422\u0438\u043f\u043e\u0432\u044b\u0435 \u0442\u0435\u0441\u0442\u044b"),
			Language.Instance.Get("TestAppoinmentForm.UserGenerated", "\u041c\u043e\u0438 \u0442\u0435\u0441\u0442\u044b"),
			Language.Instance.Get("TestAppoinmentForm.Official", "\u041e\u0444\u0438\u0446\u0438\u0430\u043b\u044c\u043d\u044b\u0435 \u0431\u0438\u043b\u0435\u0442\u044b"),
            Language.Instance.Get("TestAppoinmentForm.None","Без категории"),
		};
		#endregion

		/// <summary>
		/// Separates the parts of the school license string in LicenseToArray.
		/// </summary>
		public const string LICENSE_SPLITTER = "~#~";

		/// <summary>
		/// The collection is built immediately, so every article's Chapter must be non-null at call
		/// time. Standard and OPOP categories send the plain Text; any other category sends the
		/// FlowDoc form instead.
		/// </summary>
		public static NetExamClient.NetExamSrvClient.TheoryChapterContract GenerateNewCraneTheory(IEnumerable<TheoryArticle> currentTheory, NetExamClient.NetExamSrvClient.ContentCategories category) {
			

			return new NetExamClient.NetExamSrvClient.TheoryChapterContract
			{
				Articles = new ObservableCollection<NetExamClient.NetExamSrvClient.TheoryArticleContract>(currentTheory
					.Select(a => new NetExamClient.NetExamSrvClient.TheoryArticleContract()
					{
						ID = a.Id,
                        Text =  (category == ContentCategories.Standard ||  category == ContentCategories.OPOP) ? a.Text : a.FlowDoc,
						Title = a.Title,
						ChapterName = a.Chapter.Name
					})),
				TheoryKind = category
			};
		}

		/// <summary>
		/// The tar header size is taken from the stream length before copying. A timer fires after
		/// 50 ms and then every 100 ms, reporting overall progress across both files. For example,
		/// with a 300-byte user file and a 100-byte theory file, 50 bytes into the theory file
		/// gives (300 + 50) / 400 = 0.875. Disposing the timer when the copy finishes stops further
		/// updates.
		/// </summary>
		private static void WriteToTarArchive(LongOperationViewModel longOpViewModel, double position, double length, TarOutputStream tarOutput, FileStream source) {
			TarEntry tarEntry = TarEntry.CreateEntryFromFile(source.Name);
			tarEntry.Size = source.Length;
			tarOutput.PutNextEntry(tarEntry);
			using (new System.Threading.Timer(state =>
			{
				longOpViewModel.Percentage = (position + source.Position) / length;
			}, null, 50, 100)) {
				source.CopyTo(tarOutput);
			}
			tarOutput.CloseEntry();
			
		}

		internal static void Backup(string path)
		{

			NLoggerWrapper.Info($"Backup to {path}");
		

			// The user database is disconnected before its file is read.
			ObjectFactory.Resolve<IUnitOfWork>().UserDatabase.Disconnect();


			// The output is a gzip stream wrapping a tar stream. Restore's MultipleDbRestore reads
			// this layout back.
			using (FileStream fsBackup = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
			using (GZipStream gzBackup = new GZipStream(fsBackup, CompressionMode.Compress))
			using (var tarOutput = new TarOutputStream(gzBackup))
			{
				LongOperationViewModel longOperationViewModel = LongOperationStatusWindow.ShowLongOperationWindow();

				longOperationViewModel.ShowAfter = TimeSpan.Zero;
				longOperationViewModel.Text = LocalizableString.Create("Database.Backup", "Копирование данных...").ToString(LocalizationService.Instance);

				
				NLoggerWrapper.Trace($"dbDatabasePath ==  {ServiceSettings.Current.DBPath}");
				NLoggerWrapper.Trace($"DBUserTheoryPath ==  {ServiceSettings.Current.DBUserTheoryPath}");
				// Both sources open with FileShare.ReadWrite, so they can be read even if another
				// handle still has the file open.
				FileStream dbDatabasePath = new FileStream(ServiceSettings.Current.DBPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				FileStream dbTheoryPath = new FileStream(ServiceSettings.Current.DBUserTheoryPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

				try
				{
					NLoggerWrapper.Trace("dbDatabasePath");
					// The user database goes first at offset 0, then the theory file at the user
					// file's length, so the progress fraction runs from 0 to 1 across both
					// entries.
					WriteToTarArchive(longOperationViewModel, 0, dbDatabasePath.Length + dbTheoryPath.Length, tarOutput, dbDatabasePath);
					NLoggerWrapper.Trace("WriteToTarArchive dbTheoryPath");
					WriteToTarArchive(longOperationViewModel, dbDatabasePath.Length, dbDatabasePath.Length + dbTheoryPath.Length, tarOutput, dbTheoryPath);
				}
				catch (Exception ex)
				{
					NLoggerWrapper.Exception(ex);
					throw;
				}
				finally {
					dbDatabasePath.Close();
					dbTheoryPath.Close();
					longOperationViewModel.Close();

				}
				
				
			}
		}

		/// <summary>
		/// Every failure is logged and reported in an error message box instead of propagating.
		/// That includes an empty file, which is rejected before any parsing.
		/// </summary>
		public static void Restore(string path)
		{
			string temp = "";

			NLoggerWrapper.Info(String.Format("Restore from {0}", path));

			LongOperationViewModel longOperationViewModel = LongOperationStatusWindow.ShowLongOperationWindow();

			longOperationViewModel.ShowAfter = TimeSpan.Zero;
			longOperationViewModel.Text = LocalizableString.Create("Database.Backup", "Копирование данных...").ToString(LocalizationService.Instance);

			
			try
			{
				FileInfo fi = new FileInfo(path);

				if (fi.Length == 0)
					throw new Exception();
					
				try
				{
					// A multi-file tar archive is tried first. If that throws for any reason, the
					// file is reread as one gzip-compressed user database.
					temp = MultipleDbRestore(path, longOperationViewModel);
				}
				catch
				{
					temp = SingleDbRestore(path, longOperationViewModel);
				}
			}
			catch (Exception ex)
			{
				// temp only holds a path once one of the restore methods returned, so a file is
				// deleted here only in that case.
				if (!(string.IsNullOrWhiteSpace(temp)) && File.Exists(temp))
					File.Delete(temp);

				NLoggerWrapper.Exception(ex);
				MsgWindow.Show(MessageText.DBRestoreError, "", MsgWindowType.Error);
			}
			finally
			{
				longOperationViewModel.Close();
			}
		}

		/// <summary>
		/// Entries are matched to the configured user and theory databases by file name without
		/// extension. For example, "database.sdf" and a DBPath ending in "database.sqlite3" both
		/// give "database". Entries that match neither are skipped. If no entry matches, nothing is
		/// replaced and an empty string is returned.
		/// </summary>
		static string MultipleDbRestore(string path, LongOperationViewModel longOperationViewModel)
		{
			string tempFile = string.Empty;

			using (FileStream fsBackup = new FileStream(path, FileMode.Open, FileAccess.Read))
			using (GZipStream gzBackup = new GZipStream(fsBackup, CompressionMode.Decompress))
			using (var tarInput = new TarInputStream(gzBackup))
			{
				TarEntry tarEntry;
				while ((tarEntry = tarInput.GetNextEntry()) != null)
				{
					if (tarEntry.IsDirectory)
						continue;

					string fileName = tarEntry.Name;

					bool isTheory = false;
					string copyTo = "";

					var currentFileName = Path.GetFileName(fileName).Replace(Path.GetExtension(fileName), string.Empty);
					var userDbFileName = Path.GetFileName(ServiceSettings.Current.DBPath)?.Replace(Path.GetExtension(ServiceSettings.Current.DBPath), string.Empty);
					var theoryFileName = Path.GetFileName(ServiceSettings.Current.DBUserTheoryPath)?.Replace(Path.GetExtension(ServiceSettings.Current.DBUserTheoryPath), string.Empty);

					if (userDbFileName == currentFileName)
					{
						copyTo = ServiceSettings.Current.DBPath;
					}
					else if (theoryFileName == currentFileName)
					{
						copyTo = ServiceSettings.Current.DBUserTheoryPath;
						isTheory = true;
					}
					else
					{
						NLoggerWrapper.Trace("name {0} continue", fileName);
						continue;
					}
					
					// The temp file is created in the target's directory, so File.Replace below
					// swaps files within one folder.
					tempFile = Path.Combine(Path.GetDirectoryName(copyTo), Guid.NewGuid().ToString());

					using (FileStream tempStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
					{
						// Progress is measured on the compressed backup file: its read position
						// over its total length.
						double length = fsBackup.Length;
						using (new System.Threading.Timer(state =>
						{
							longOperationViewModel.Percentage = fsBackup.Position / length;
						}, null, 50, 100))
						{
							tarInput.CopyTo(tempStream);
						}
						
					}
					
					// An .sdf entry is converted to SQLite first. The raw extract is deleted, and
					// the converted file takes its place.
					if (fileName.EndsWith(".sdf"))
					{
						string migratedFile = isTheory ? MigrateTheoryDb(tempFile) : MigrateUserDb(tempFile);
						File.Delete(tempFile);
						tempFile = migratedFile;
					}

					// The open connection or theory entities are released first so the target file
					// can be replaced.
					if (copyTo == ServiceSettings.Current.DBPath)
					{
						ObjectFactory.Resolve<IUnitOfWork>().UserDatabase.Disconnect();
					}

					if (copyTo == ServiceSettings.Current.DBUserTheoryPath)
					{
						NetExam.Theory.TheoryDB.Entities.Dispose();
					}
					
					// With a null backup path, the previous target file is not kept.
					File.Replace(tempFile, copyTo, null);
				}
				
			}

			
			return tempFile;
		}
		
		/// <summary>
		/// The whole decompressed stream is treated as one user database and is always passed
		/// through the migrator in "all" mode before replacing DBPath.
		/// </summary>
		static string SingleDbRestore(string path, LongOperationViewModel longOperationViewModel)
		{
			string tempFile;
			using (FileStream fsBackup = new FileStream(path, FileMode.Open, FileAccess.Read))
			using (GZipStream gzBackup = new GZipStream(fsBackup, CompressionMode.Decompress))
			{
				tempFile = Path.Combine(Path.GetDirectoryName(ServiceSettings.Current.DBPath), Guid.NewGuid().ToString());
				using (FileStream tempStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
				{
					gzBackup.CopyToWithUI(tempStream, LocalizableString.Create("Database.Restore", "Восстановление данных..."), longOperationViewModel);
				}

				string migratedFile = MigrateUserDb(tempFile);
				File.Delete(tempFile);

				tempFile = migratedFile;

				ObjectFactory.Resolve<IUnitOfWork>().UserDatabase.Disconnect();
				File.Replace(tempFile, ServiceSettings.Current.DBPath, null);
			}
			return tempFile;
		}

		static string MigrateTheoryDb(string oldDatabasePath)
		{
			return MigrateDb(oldDatabasePath, "theory");
		}

		static string MigrateUserDb(string oldDatabasePath)
		{
			return MigrateDb(oldDatabasePath, "all");
		}
		static string MigrateUserBranchDb(string oldDatabasePath)
		{
			return MigrateDb(oldDatabasePath, "all-b");
		}

		/// <summary>
		/// The output path comes from Path.GetTempFileName, which creates an empty file in the
		/// system temp folder. The migrator path is relative to the current working directory. If
		/// the process could not be started or exits with a nonzero code, the output file is
		/// deleted and the method throws.
		/// </summary>
		static string MigrateDb(string oldDatabasePath, string mode)
		{
			string tempFile = Path.GetTempFileName();
			string exeFile = Path.Combine("Required", "SSCEMigrator", "SSCEToSQLiteMigrator.exe");

			if (!File.Exists(exeFile))
				throw new InvalidOperationException("Migrator not found");

			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
			start.FileName = exeFile;
			start.Arguments = $"--mode {mode} --show-log --sdf \"{oldDatabasePath}\" --sqlite \"{tempFile}\"";
			start.CreateNoWindow = true;
			start.UseShellExecute = false;
			var process = System.Diagnostics.Process.Start(start);
			process?.WaitForExit();
			if (process == null || process.ExitCode != 0)
			{
				File.Delete(tempFile);
				throw new InvalidOperationException("Migration failed");
			}
			return tempFile;
		}

		/// <summary>
		/// The license is read fresh from the service, not from the cached SchoolInfo; a null
		/// license is treated as empty.
		/// </summary>
		public static string[] LicenseToArray()
		{
			string license = SchoolService.GetSchoolInfo().Lic ?? string.Empty;
			// A license containing the splitter is split on every occurrence, so it can yield more
			// than two parts.
			if (!string.IsNullOrEmpty(license) && license.Contains(LICENSE_SPLITTER))
				return license.Split(new[] { LICENSE_SPLITTER }, StringSplitOptions.None);

			// Otherwise the text is cut at the first digit or symbol character. For example,
			// "AB123" gives "AB" and "123". An empty license gives two empty strings.
			return new[]
			{
				new string(license.TakeWhile(c => !char.IsNumber(c) && !char.IsSymbol(c)).ToArray()),
				license.Substring(license.TakeWhile(c => !char.IsNumber(c) && !char.IsSymbol(c)).ToArray().Length, license.Length - license.TakeWhile(c => !char.IsNumber(c) && !char.IsSymbol(c)).ToArray().Length)
			};
		}		

		/// <summary>
		/// A new list is built on each read. The teacher entry sits at index 2, matching its
		/// TypeId, after two null slots.
		/// </summary>
		public static List<UserType> UserTypes => new List<UserType>()
		{
			null,
			null,
			new UserType
			{
				TypeId = 2,
				TypeName = LocalizationService.Instance.GetValueOrDefault("UserType.Teacher", "Преподаватель")
			}
		};

		/// <summary>
		/// Only the three theory categories have titles; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static string GetTheoryCategoryTitle(ContentCategories category) {
			switch (category)
			{
				case ContentCategories.Standard:
					return s_standardTheoryTitle;
				case ContentCategories.UserGenerated:
					return s_userGeneratedTheoryTitle;
				case ContentCategories.OPOP:
					return s_opopsTheoryTitle;
			default:
					throw new ArgumentOutOfRangeException(nameof(category), category, null);
			}
		}

		/// <summary>
		/// This is a lazy iterator, so the edition is read when enumeration starts. Official is
		/// left out for both crane editions, Standard for the excavator edition, and UserGenerated
		/// is always yielded last.
		/// </summary>
		public static IEnumerable<Tuple<ContentCategories, string>> GetAvailableTypes()
		{
			var edition = App.Current.Edition.ProductEdition;
			if (edition != ProductEdition.Crane && edition != ProductEdition.Crane2015	)
				yield return
					Tuple.Create(ContentCategories.Official,
						LocalizationService.Instance.GetValueOrDefault("TestAppoinmentForm.Official",
							"Официальные билеты"));
			if (edition != ProductEdition.Excavator)
				yield return
					Tuple.Create(ContentCategories.Standard,
						LocalizationService.Instance.GetValueOrDefault("TicketQuestionsForm.OfficialTests",
							"Типовые тесты"));

			yield return
				Tuple.Create(ContentCategories.UserGenerated,
					LocalizationService.Instance.GetValueOrDefault("TicketQuestionsForm.LectorsTests", "Мои тесты"));
		}

		public static TicketCategory TicketCategoryNone
		{
			get { return _ticketCategoryNone.Value; }
		}
	}
}
