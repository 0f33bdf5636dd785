/*
 * Edits one group, either a new one or an existing one, in a form whose Name and date fields are
 * mapped onto the GroupModel held in Group. Name and the dates stay on the view model until
 * SaveGroup passes validation and calls UpdateExplicitViewModelToModelMappings; the model then
 * goes to GroupControlModel as an add or a save. ValidateFields requires a non-blank name, a
 * from-date strictly before the to-date, and a name that no other group in
 * GroupControlModel.GroupCollection uses. Cancel and delete also go through GroupControlModel.
 * Delete also checks TestControlModel so that a group still used by tests is not removed.
 */
namespace Dorleria.NetExam.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Catel.Data;
    using Catel.MVVM;

    using Common;

    using Models;

    using NLog;

    /// <summary>
    /// GroupViewModel view model.
    /// </summary>
    public class GroupViewModel : ViewModelBase
    {
        #region Поля

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IMsgWindowService _msgWindowService;

        /// <summary>
        /// Shared source of the group list, the selected group and the add, save, delete and
        /// new-group operations used by the commands and by validation.
        /// </summary>
        private readonly GroupControlModel _groupControlModel;

        /// <summary>
        /// Модель управления для теста
        /// </summary>
        private readonly TestControlModel _testControlModel;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupViewModel"/> class.
        /// </summary>
        /// <param name="group">Выбранная группа</param>
        /// <param name="msgWindowService"></param>
        /// <param name="groupControlModel">модель GroupControl</param>
        /// <param name="testControlModel">модель управляющая тестом</param>
        public GroupViewModel(GroupModel group, IMsgWindowService msgWindowService, GroupControlModel groupControlModel, TestControlModel testControlModel)
        {
            /* Отложенная валидация */
            SuspendValidation = true;

            _msgWindowService = msgWindowService;

            _groupControlModel = groupControlModel;

            _testControlModel = testControlModel;

            // IsAddGroup below is computed from the argument, not from Group, so it still reports
            // add mode after Group is replaced by a blank group; validation is suspended, so these
            // assignments raise no errors on an untouched form.
            Group = group;

            /* если группа не передана, то добавляется новая группа */
            IsAddGroup = group == null;

            // A null argument means add mode: a blank group from GroupControlModel becomes the
            // model, and the mapped properties start from its values.
            if (Group == null)
            {
                Group = groupControlModel.NewGroup();
            }

            /* Включение немедленной валидации */
            SuspendValidation = false;
        }

        #endregion

        #region Свойства

        public override string Title => "Group view model.";

        /// <summary>
        /// Группа
        /// </summary>
        [Model]
        public GroupModel Group
        {
            get { return GetValue<GroupModel>(GroupProperty); }
            private set { SetValue(GroupProperty, value); }
        }

        /// <summary>
        /// Идентификатор группы  
        /// </summary>
        [ViewModelToModel("Group")]
        public Guid Id
        {
            // Id uses the default mapping mode, so it follows the model directly, while Name and
            // the dates below are Explicit.
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Наименование группы
        /// </summary>
        [ViewModelToModel("Group", Mode = ViewModelToModelMode.Explicit)]
        public string Name
        {
            // Explicit mode: values written here reach Group only when SaveGroup calls
            // UpdateExplicitViewModelToModelMappings, so unsaved edits never touch the stored
            // model.
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Дата с которой действует
        /// </summary>
        [ViewModelToModel("Group", Mode = ViewModelToModelMode.Explicit)]
        public DateTime? FromDate
        {
            get { return GetValue<DateTime?>(FromDateProperty); }
            set { SetValue(FromDateProperty, value); }
        }

        /// <summary>
        /// Дата по которую действует
        /// </summary>
        [ViewModelToModel("Group", Mode = ViewModelToModelMode.Explicit)]
        public DateTime? ToDate
        {
            get { return GetValue<DateTime?>(ToDateProperty); }
            set { SetValue(ToDateProperty, value); }
        }

        /// <summary>
        /// Признак Добавления группы
        /// </summary>
        public bool IsAddGroup
        {
            // Decides whether SaveGroup calls AddGroup or SaveGroup, and whether save and cancel
            // reset the form with a fresh blank group.
            get { return GetValue<bool>(IsAddGroupProperty); }
            set { SetValue(IsAddGroupProperty, value); }
        }

        /// <summary>
        /// Флаг показывающий открыт ли Expander
        /// </summary>
        public bool IsExpanded
        {
            get { return GetValue<bool>(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        #endregion

        #region команды

        /// <summary>
        /// Описание команды SaveGroup
        /// </summary>
        private Command _saveGroupCommand;

        /// <summary>
        /// Get the SaveGroup command.
        /// </summary>
        public Command SaveGroupCommand => _saveGroupCommand ?? (_saveGroupCommand = new Command(SaveGroup, null, "SaveGroup"));

        /// <summary>
        /// Runs during Catel validation; each failed rule adds its own field error, so several
        /// errors can be reported at once.
        /// </summary>
        protected override void ValidateFields(List<IFieldValidationResult> validationResults)
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                validationResults.Add(FieldValidationResult.CreateError(NameProperty, MessageText.GroupInputName));
            }
            // если хотя бы одна дата не указана, или обе указаны и первая не меньше второй
            // отображаем сообщение об ошибке
            if ((FromDate == null) || (ToDate == null) || (FromDate != null && ToDate != null && FromDate.Value >= ToDate.Value))
            {
                // The date error is attached to FromDate only. Example: both dates on the same day
                // give FromDate >= ToDate and fail, while a to-date one day later passes.
                validationResults.Add(FieldValidationResult.CreateError(FromDateProperty, MessageText.GroupInputDatesError));
            }

            // The duplicate check ignores case and surrounding spaces, so " Alpha " clashes with
            // "ALPHA". The Id comparison skips the group being edited, so saving an existing group
            // under its own name is not flagged.
            var curGroup = Group;
            if (_groupControlModel.GroupCollection.Any(
                 g => (g.Name.ToUpper().Trim() == Name?.ToUpper().Trim())
                 && (curGroup?.Id != g.Id)))
            {
                validationResults.Add(
                    FieldValidationResult.CreateError(
                        NameProperty,
                        MessageText.GroupAlreadyExist));
            }
        }

        /// <summary>
        /// Save group
        /// </summary>
        private void SaveGroup()
        {
            Logger.Info("Сохранить");

            // Forces a full validation pass even if nothing changed, so required fields left
            // untouched on a fresh form are still caught.
            Validate(true);

            if (this.GetValidationContext().HasErrors)
            {
                // Only the first error is shown in the message box.
                var error = this.GetValidationContext().GetErrors().First();

                if (error is FieldValidationResult error2)
                    this.RaisePropertyChanged(() => error2.PropertyName);

                _msgWindowService.Show(
                    error.Message,
                    string.Empty,
                    MsgWindowType.MsgOk);

                // Returning here leaves Group unchanged, because the Explicit mappings have not
                // been pushed to it yet.
                return;
            }

            // Must run before the add or save: it copies Name, FromDate and ToDate into Group,
            // which until now held only the stored values.
            UpdateExplicitViewModelToModelMappings();

            var group = Group;

            if (IsAddGroup)
            {
                // Only a new group gets a creation time; an existing group keeps its stored
                // Created value.
                group.Created = DateTime.Now;

                _groupControlModel.AddGroup(group);
            }
            else
            {
                _groupControlModel.SaveGroup(group);
            }

            IsExpanded = false;

            // After an add, the form is reset to a new blank group, so the next add does not reuse
            // the object just handed to GroupControlModel.
            if (IsAddGroup)
            {
                Group = _groupControlModel.NewGroup();
            }
        }

        /// <summary>
        /// Описание команды CancelGroup
        /// </summary>
        private Command _cancelGroupCommand;

        /// <summary>
        /// Get the CancelGroup command.
        /// </summary>        
        public Command CancelGroupCommand => _cancelGroupCommand ?? (_cancelGroupCommand = new Command(CancelGroup));

        /// <summary>
        /// Cancel of editing group
        /// </summary>
        private void CancelGroup()
        {
            Logger.Info("Отменить");

            IsExpanded = false;

            // In add mode, pending input is discarded by swapping in a new blank group. In edit
            // mode, the Explicit edits were never pushed to the model, so only a change
            // notification for Group is raised.
            if (IsAddGroup)
            {
                Group = _groupControlModel.NewGroup();
            }
            else
            {
                RaisePropertyChanged(() => Group);
            }
        }

        /// <summary>
        /// Описание команды DeleteGroup
        /// </summary>
        private Command _deleteGroupCommand;

        /// <summary>
        /// Get the DeleteGroup command.
        /// </summary>
        public Command DeleteGroupCommand => _deleteGroupCommand ?? (_deleteGroupCommand = new Command(DeleteGroup, null, "DeleteGroup"));

        /// <summary>
        /// Method ti invoke when the DeleteGroup command is executed.
        /// </summary>
        private void DeleteGroup()
        {
            Logger.Info("Удалить группу");
            Logger.Debug("DeleteGroup {student}", Group);

            // The usage check runs only when this group is the selected one or no group is
            // selected; then any test whose student has this group's Id blocks deletion with a
            // message.
            if ((Group == _groupControlModel.SelectedGroup) || (_groupControlModel.SelectedGroup == null))
            {
                if (_testControlModel.TestList.Any(t => t.StudentModel.GroupId == Group.Id))
                {
                    _msgWindowService.Show(MessageText.GroupNoDelete);
                    return;
                }
            }

            if (Group != null)
            {
                // A null dialog result counts as No, so the group is deleted only after an
                // explicit Yes.
                if (_msgWindowService.Show(MessageText.GroupDeleteQuestion, string.Empty, MsgWindowType.MsgYesNo) ?? false)
                {
                    _groupControlModel.DeleteGroup(Group);
                }
            }
        }

        #endregion

        #region PropertyData

        /// <summary>
        /// The registered names must match the CLR property names, because Catel uses them both for
        /// GetValue/SetValue and for the ViewModelToModel mappings to GroupModel.
        /// </summary>
        public static readonly PropertyData GroupProperty = RegisterProperty(nameof(Group), typeof(GroupModel), null);
        public static readonly PropertyData IdProperty = RegisterProperty(nameof(Id), typeof(Guid), null);
        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string), null);
        public static readonly PropertyData FromDateProperty = RegisterProperty(nameof(FromDate), typeof(DateTime?), null);
        public static readonly PropertyData ToDateProperty = RegisterProperty(nameof(ToDate), typeof(DateTime?), null);
        public static readonly PropertyData IsAddGroupProperty = RegisterProperty(nameof(IsAddGroup), typeof(bool), null);
        public static readonly PropertyData IsExpandedProperty = RegisterProperty(nameof(IsExpanded), typeof(bool), null);

        #endregion
    }
}
