/*
 * A view model for an admin page. It shows the service port, which is read once from the service
 * settings when the object is built, and a backup path. It offers two commands that back up or
 * restore the ticket and user databases through a backup service. Each command asks the user for a
 * file, connects both database services, and then passes the work on as a Func<bool> with a
 * localized finish message through LongRunningOpEvent. The subscriber decides how that work runs.
 * If nothing subscribes, nothing runs.
 */
namespace Dorleria.NetExam.ViewModels
{
    using System;
    using System.Collections.Generic;

    using NLog;

    using Catel.Data;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Services;

    using Dorleria.NetExam.Common;
    using Dorleria.NetExam.Service;
    using Dorleria.NetExam.Settings;
    using Dorleria.Toolkit.Localization;

    public class AdminPageViewModel
        : ViewModelBase
    {
        private readonly IServiceSettings _serviceSettings;
        private readonly ILocalizationService _localizationService;
        private readonly ISaveFileService _saveFileService;
        private readonly IUserDbService _userDbService;
        private readonly IMsgWindowService _msgWindowService;
        private readonly IOpenFileService _openFileService;
        private readonly IUserTicketDbService _userTicketDbService;
        private readonly IBackupService _backupService;
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The action returns the bool result of the backup service call. The finish text is the
        /// localized message to show once the action has run.
        /// </summary>
        public delegate void LongRunningOp(Func<bool> action, LocalizableString finishText);

        public event LongRunningOp LongRunningOpEvent;

        public static readonly PropertyData PortProperty =
            RegisterProperty("Port",
                typeof(int));

        /// <summary>Register the <see langword="BackupPath" /> property so it is known in the class [Catel.Data.PropertyData].</summary>
        public static readonly PropertyData BackupPathProperty =
            RegisterProperty("BackupPath",
                typeof(string));

        #region Constructors and Destructors

        public AdminPageViewModel(IServiceSettings serviceSettings,
            ILocalizationService localizationService,
            ISaveFileService saveFileService,
            IUserDbService userDbService,
            IMsgWindowService msgWindowService,
            IOpenFileService openFileService,
            IUserTicketDbService userTicketDbService,
            IBackupService backupService)
        {
            _serviceSettings = serviceSettings;
            _localizationService = localizationService;
            _saveFileService = saveFileService;
            _userDbService = userDbService;
            _msgWindowService = msgWindowService;
            _openFileService = openFileService;
            _userTicketDbService = userTicketDbService;
            _backupService = backupService;
            // Port is set here only once, from the settings. This class does not read or write the
            // setting again.
            Port = _serviceSettings.Port;
        }

        #endregion Constructors and Destructors

        #region Свойства модели

        /// <summary>Gets or sets the property value.</summary>
        public int Port
        {
            get
            {
                return GetValue<int>(PortProperty);
            }

            set
            {
                SetValue(PortProperty, value);
            }
        }

        /// <summary>Gets or sets the property value.</summary>
        public string BackupPath
        {
            get
            {
                return GetValue<string>(BackupPathProperty);
            }

            set
            {
                SetValue(BackupPathProperty, value);
            }
        }

        #endregion Свойства модели

        #region Commands

        private Command _backupCommand;

        public Command BackupCommand
        {
            get
            {
                // The command is created on first access and then cached, so every binding gets
                // the same instance. CanBackup always returns true, so the command is always
                // enabled.
                return _backupCommand ?? (_backupCommand = new Command(Backup, CanBackup));
            }
        }

        private void Backup()
        {
            Logger.Info("Backup");
            // The filter uses the "description|pattern" format of a file dialog. The Russian
            // default text is used when the localization key is missing.
            _saveFileService.Filter = _localizationService.GetValueOrDefault("AdminPage.ArchiveBackup", "Архивы данных (*.backup)|*.backup");
            // DetermineFile returns false when the dialog is cancelled. In that case nothing is
            // connected or queued.
            if (_saveFileService.DetermineFile())
            {
                Logger.Info("Backup(" + _saveFileService.FileName + ")");
                // Both database services are connected here, on the calling thread, before the
                // operation is handed to the event subscriber.
                _userTicketDbService.Connect();
                _userDbService.Connect();

                // The lambda reads _saveFileService.FileName when it is invoked, not when it is
                // built. The list gives the ticket database first and the user database second,
                // and Restore keeps the same order.
                DoLongRunningOp(
                    () => _backupService.Backup(new List<ISerializableDb> { _userTicketDbService, _userDbService }, _saveFileService.FileName),
                    (LocalizableString)_localizationService.GetValueOrDefault("Database.BackedUp", "Данные успешно сохранены!"));
            }
        }

        private bool CanBackup()
        {
            return true;
        }

        private Command _restoreCommand;
        public Command RestoreCommand
        {
            get
            {
                return _restoreCommand ?? (_restoreCommand = new Command(Restore));
            }
        }

        private void Restore()
        {
            Logger.Info("Restore");
            // Show returns a nullable bool. A null result counts as a refusal through "?? false",
            // so only an explicit OK goes on to the file dialog.
            if (_msgWindowService.Show(
                MessageText.DBRestoreQuestion,
                string.Empty,
                MsgWindowType.OkCancel) ?? false)
            {
                _openFileService.Filter = _localizationService.GetValueOrDefault("AdminPage.ArchiveBackup", "Архивы данных (*.backup)|*.backup");
                // Only one archive file can be chosen, because the restore reads from the single
                // FileName.
                _openFileService.IsMultiSelect = false;
                if (_openFileService.DetermineFile())
                {
                    _userTicketDbService.Connect();
                    _userDbService.Connect();

                    Logger.Info("Restore(" + _openFileService.FileName + ")");

                    DoLongRunningOp(
                        () => _backupService.Restore(new List<ISerializableDb> { _userTicketDbService, _userDbService }, _openFileService.FileName),
                        (LocalizableString)_localizationService.GetValueOrDefault("Database.Restored", "Данные успешно восстановлены!"));
                }
            }
        }

        #endregion // Commands

        /// <summary>
        /// The method is virtual so that a subclass can run or dispatch the operation itself. The
        /// null-conditional Invoke skips the call when nothing has subscribed.
        /// </summary>
        protected virtual void DoLongRunningOp(Func<bool> action, LocalizableString finishtext)
        {
            LongRunningOpEvent?.Invoke(action, finishtext);
        }
    }
}
