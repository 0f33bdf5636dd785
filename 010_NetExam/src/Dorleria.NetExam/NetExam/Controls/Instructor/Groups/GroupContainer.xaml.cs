/*
 * Edits one exam group inside an expander. Expanding with no data context creates a blank Group.
 * Save validates the name and dates, commits the binding group, then either adds the group or
 * saves edits to it. Delete archives the group. After each save or delete the list in
 * GroupControl.Current is reloaded, so that control must already exist.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;
using Catel.IoC;
using UIFunc;
using Application = System.Windows.Application;

namespace Dorleria.NetExam.Controls.Instructor.Groups
{
    /// <summary>
    /// Interaction logic for GroupContainer.xaml
    /// </summary>
    public partial class GroupContainer
    {
        public GroupContainer()
        {
            _groupService = Catel.IoC.ServiceLocator.Default.ResolveType<IGroupService>();

            // Added before InitializeComponent so the entry already exists while the markup that
            // looks up this key is being built.
            this.Resources.Add("GroupContainer.AddGroup", LocalizationService.Instance.GetValueOrDefault("GroupContainer.AddGroup", "Добавить группу"));

            InitializeComponent();

            BtnDel.Content = LocalizationService.Instance.GetValueOrDefault("GroupContainer.Del", "x");
            txGroupTitle.Text = LocalizationService.Instance.GetValueOrDefault("GroupContainer.GroupTitle", "Наименование группы:");
            txStartStudy.Text = LocalizationService.Instance.GetValueOrDefault("GroupContainer.StartStudy", "Дата начала обучения:");
            txEndStudy.Text = LocalizationService.Instance.GetValueOrDefault("GroupContainer.EndStudy", "Дата конца обучения:");
            BtnSave.Content = LocalizationService.Instance.GetValueOrDefault("GroupContainer.Save", "Сохранить");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("GroupContainer.Cancel", "Отменить");
        }

        private readonly IGroupService _groupService;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Style expanderStyle = Application.Current.Resources["Expander"] as Style;
            Style expanderFakeStyle = Application.Current.Resources["Expander_Fake"] as Style;

            // A collapsed delete button selects the Expander_Fake style instead of Expander; both
            // come from application resources, and a missing key gives a null style.
            expanderMain.Style = BtnDel.Visibility == Visibility.Visible ?  expanderStyle : expanderFakeStyle;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(tbName.Text))
            {
                MsgWindow.Show(MessageText.GroupInputName);

                return;
            }
            // Both dates are required and the start must be strictly earlier than the end, so a
            // start equal to the end is rejected.
            if (dtBegin.SelectedDate == null || dtEnd.SelectedDate == null ||
                (dtBegin.SelectedDate.HasValue && dtEnd.SelectedDate.HasValue && dtBegin.SelectedDate.Value >= dtEnd.SelectedDate.Value) )
            {
                MsgWindow.Show(MessageText.GroupInputDatesError);

                return;
            }

            // The duplicate check below compares upper-cased, trimmed names and skips the group
            // with this Id. So ' math ' clashes with another group named 'Math', while an existing
            // group can be saved under its own name.
            Group group = this.DataContext as Group;

            //Проверка наличия группы в базе по наименованию
            if (_groupService.GetGroups().Any(g => g.Name.ToUpper().Trim() == tbName.Text.ToUpper().Trim() && g.Id != group.Id))
            {
                MsgWindow.Show(MessageText.GroupAlreadyExist);
                
                return;
            }

            // Only after validation passes are the edited field values written into the Group.
            bindingGroups.CommitEdit();

            // A group not yet stored is the blank one from expanderMain_Expanded. It is stamped
            // and added, and the data context is cleared so the next expand builds a fresh Group.
            if (_groupService.GetGroupById(group.Id) == null)
            {
                group.Created = DateTime.Now;

                _groupService.AddGroup(group);

                this.DataContext = null;
            }

           _groupService.SaveChanges(); 

            expanderMain.IsExpanded = false;

            GroupControl.Current.ReloadGroups();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            expanderMain.IsExpanded = false;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // Deletion is refused while a test is running if this group is the current group or no
            // current group is set. Otherwise, after a yes answer, the group is archived rather
            // than removed, with a wait window open until the list is reloaded.
            Group group = this.DataContext as Group;

            //Если группе назначили тест то выводим сообщение и выходим. 
            if (group == _groupService.GetCurrentGroup() || _groupService.GetCurrentGroup() == null)
            {
                if (Tests.TestControl.Current.IsStart)
                {
                    MsgWindow.Show(MessageText.GroupNoDelete);

                    return;
                }
            }

            if (group != null)
            {
                if (MsgWindow.Show(MessageText.GroupDeleteQuestion, "", MsgWindowType.YesNo) == true)
                {
                    MsgWindow.Show(Common.Language.Instance.Get("TestListControl.RemovingGroupPleaseWait", "Пожалуйста, подождите..."),
                               Common.Language.Instance.Get("TestListControl.RemovingGroup", "Удаляю группу..."), MsgWindowType.Wait);

                _groupService.ArchiveGroup(group);

                _groupService.SaveChanges();

                GroupControl.Current.ReloadGroups();

                MsgWindow.Close();
                }

            }
        }

        public Visibility BtnDelVisibility
        {
            set { BtnDel.Visibility = Visibility.Collapsed; }
            get { return BtnDel.Visibility; }
        }

        private void expanderMain_Expanded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
            {
              // Its Id is not yet stored, so Save treats it as new; both study dates start equal
              // and must be changed before Save accepts them.
              this.DataContext = new Group()
                {
                    Id = Guid.NewGuid(), IsArchive= false,  Created = DateTime.Now, FromDate = DateTime.Now, ToDate = DateTime.Now 
                };
            }
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // Reloads every bound field from the Group, so a Cancel or collapse discards edits
            // that CommitEdit never wrote.
            bindingGroups.BindingExpressions.ToList().ForEach(b=> b.UpdateTarget());
        }

        private void Title_Click(object sender, RoutedEventArgs e)
        {
            //Делаем запись выделенной в листе.
            UIFunctions.SelectListBoxItem(sender as FrameworkElement);

            GroupControl.Current.add_student.expanderMain_Expanded(null, null);
        }
    }
}
