/*
 * Edits, creates and archives one instructor group, which is bound through DataContext and shown
 * inside an expander. Expanding a container that has no DataContext gives it a fresh Group. Save
 * validates the input and commits the binding group into that object. If the object is not yet in
 * the database, Save inserts it with a link to the current user, then saves and refreshes the
 * shared GroupControl and LessonSettings views. Collapsing pushes the object's values back into
 * the inputs, so unsaved edits are lost. Delete archives the group rather than removing it.
 */
namespace NetExam.Controls.Instructor.Groups
{
    using NetExam.Controls.Instructor;
    using NetExam.Controls.Lessons;
    using NetExam.DataAccess.DB;
    using NetExam.DataAccess.DB.Entities;
    using NetExam.DB;
    using NetExam.Forms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Common.NetExam;
    using NLog;
    using Logger = Dorleria.Utilities.Catalogizer.Logger;

    /// <summary>
    /// Логика взаимодействия для GroupContainer.xaml
    /// </summary>
    public partial class GroupContainer : System.Windows.Controls.UserControl
    {
        public GroupContainer()
        {
            // Строка добавляется в ресурсы до InitializeComponent, так как на неё ссылается разметка
            Resources.Add("GroupContainer.AddGroup", Common.Language.Instance.Get("GroupContainer.AddGroup", "Добавить группу"));

            InitializeComponent();

            // Each caption is fetched from the language table by key, and the second argument is
            // the default text given to the lookup.
            BtnDel.Content = Common.Language.Instance.Get("GroupContainer.Del", "x");

            txGroupTitle.Text = Common.Language.Instance.Get("GroupContainer.GroupTitle", "Наименование группы:");
            txStartStudy.Text = Common.Language.Instance.Get("GroupContainer.StartStudy", "Дата начала обучения:");
            txEndStudy.Text = Common.Language.Instance.Get("GroupContainer.EndStudy", "Дата конца обучения:");
            BtnSave.Content = Common.Language.Instance.Get("GroupContainer.Save", "Сохранить");
            BtnCancel.Content = Common.Language.Instance.Get("GroupContainer.Cancel", "Отменить");
            chbSpecial.Content = Common.Language.Instance.Get("GroupContainer.DOPOG", "Опасные грузы");
        }

        /// <summary>
        /// The style depends on whether the delete button is shown: a container with a visible
        /// BtnDel gets the "Expander" style, and any other gets "Expander_Fake". The check runs at
        /// load, so BtnDelVisibility must be set before then.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Style style = ((App.Current).Resources["Expander"] as Style);
            Style style_fake = ((App.Current).Resources["Expander_Fake"] as Style);

            if (BtnDel.Visibility == Visibility.Visible)
            {
                expanderMain.Style = style;
            }
            else
            {
                expanderMain.Style = style_fake;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var curGroup = this.DataContext as Group;

            // An existing group (one that has a name) that LessonControl reports as locked cannot
            // be edited. A Group created on expand has no name yet, so it passes this check.
            if (!LessonControl.CanEditOrDeleteGroup(curGroup.id) && curGroup.name != null)
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupNoDeleteAndEdit, "", MsgWindowType.Informaton);
                return;
            }

            if (String.IsNullOrWhiteSpace(tbName.Text))
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupInputName, "", MsgWindowType.Informaton);

                return;
            }

            // Both dates are required and the start must be strictly earlier than the end, so a
            // start and end at the same moment are rejected.
            if (dtBegin.SelectedDate == null || dtEnd.SelectedDate == null || (dtBegin.SelectedDate != null && dtEnd.SelectedDate != null && (DateTime)dtBegin.SelectedDate >= (DateTime)dtEnd.SelectedDate))
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupInputDatesError, "", MsgWindowType.Informaton);

                return;
            }
            // Duplicates are searched among the current user's non-archived groups, comparing
            // trimmed upper-case names and skipping the group being edited. For example, "
            // Drivers" and "drivers " count as the same name.
            List<Group> guids = (from g in Database.CurrentUser.InstructorsToGroupsLinks select g.Group).Where(g => (g.IsArchive == false && g.name.ToUpper().Trim() == tbName.Text.ToUpper().Trim() && g.id != curGroup.id)).ToList();
            if (guids.Any())
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupAlreadyExist, "", MsgWindowType.Informaton);

                return;
            }



            //Сбрасывем значения полей вводв, чтобы в объекте Group обновились
            bindingGroups.CommitEdit();

            //Если добавление, то добовляем группу в базу
            if (!Database.Entity.Groups.Any(g => g.id == curGroup.id))
            {
                // A group counts as new when its id is not yet in the Groups set, which is true of
                // the Guid assigned on expand. The creation time is stamped again here, at the
                // moment of saving.
                curGroup.created = DateTime.Now;
                Database.Entity.Groups.AddObject(curGroup);

                // Делаем привязку созданной группы к текущему пользователю
                curGroup.InstructorsToGroupsLinks.Add(new InstructorsToGroupsLink() { id = Guid.NewGuid(), Group = curGroup, Instructor = Database.CurrentUser });

                // Clearing DataContext makes the next expand build a fresh Group, so the add
                // container does not keep editing the group it has just saved.
                this.DataContext = null;
            }

            // Save runs for both new and edited groups. The collapse that follows reloads the
            // inputs from the saved object.
            Database.Save();

            //Убирам раскрытие контейнера
            expanderMain.IsExpanded = false;

            //Обновляем список групп        
            GroupControl.Current.ReloadGroups();

            //Обновляем данные, для настроек теста
            LessonSettings.Current.UpdateData();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing is enough to cancel, because the Collapsed handler reloads the inputs
            // from the bound object.
            expanderMain.IsExpanded = false;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var group = this.DataContext as Group;


            // Если удаление в странице добавления группы,
            // то группа, которая удаляться не должна отображаться выбранной,
            // или там не должна быть выбранной группы вообще. Остальное проверяется как обычно
            if (group == Lesson.Group || Lesson.Group == null)
            {
                if (LessonControl.CanEditOrDeleteGroup(group.id) == false)
                {
                    MsgWindow.Show(Common.NetExam.MessageText.GroupNoDelete, "", MsgWindowType.Informaton);

                    return;
                }
            }

            if (group != null)
            {
                // Deletion is soft: after the user confirms, every student of the group and the
                // group itself are flagged IsArchive and saved. The group list is then reloaded
                // from Database.GroupsNoAchive.
                bool IsDel = NetExam.Forms.MsgWindow.Show(Common.NetExam.MessageText.GroupDeleteQuestion, "", MsgWindowType.Question) == true;
                if (IsDel)
                {
                    group.Students.ToList().ForEach(s => { s.IsArchive = true; });
                    group.IsArchive = true;
                    Database.Save();
                    GroupControl.Current.ReloadGroups();
                }
            }

            // Обновляем данные с группами
            LessonSettings.Current.UpdateData();

        }

        public Visibility BtnDelVisibility
        {
            get
            {
                return BtnDel.Visibility;
            }
            set
            {
                BtnDel.Visibility = Visibility.Hidden;
            }
        }

        private void expanderMain_Expanded(object sender, RoutedEventArgs e)
        {
            // A container without a bound object gets a new Group with a fresh Guid, not archived,
            // with both dates set to now and the ticket category Database.TicketCategories_DOPOG.
            // It is added to the database only on Save.
            if (this.DataContext == null)
            {

                this.DataContext = new NetExam.DataAccess.DB.Entities.Group
                {
                    id = Guid.NewGuid(),
                    IsArchive = false,
                    created = DateTime.Now,
                    fromDate = DateTime.Now,
                    toDate = DateTime.Now,
                    TicketCategories_id = Database.TicketCategories_DOPOG
                };
            }
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // Возвращаем в поля ввода значения из объекта, отменяя несохранённые изменения
            bindingGroups.BindingExpressions.ToList().ForEach(b => { b.UpdateTarget(); });
        }

        private void Title_Click(object sender, RoutedEventArgs e)
        {
            // Селектит вверх по дереву, пока не найдёт listboxitem
            //и выбирем его (конкертную группу)
            UIFunctions.SelectListBoxItem(sender as FrameworkElement);

            // Calls the Expanded handler of GroupControl's add_student directly with null
            // arguments, so its setup runs without the user expanding it.
            GroupControl.Current.add_student.expanderMain_Expanded(null, null);
        }
    }
}
