/*
 * Provides an expandable editor for one Group held in DataContext, used both to add a new group
 * and to edit or delete an existing one. Expanding with no DataContext creates a blank Group. Save
 * validates the input, commits the binding group into the Group, inserts it for the current user
 * if it is new, saves, collapses, and publishes GroupsUpdatedEvent so listeners such as
 * GroupControl reload. Delete archives the group and its students instead of removing them.
 * Collapsing re-reads every binding from the Group, so input that was never committed is thrown
 * away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Practices.Unity;

using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Infrastructure.SQLite;
using Dorleria.NetExam.Infrastructure.Extensions;
using Dorleria.NetExam.Shared;
using System.Data.Entity;
using System.Windows.Media.Animation;

using Dorleria.Toolkit.Patterns.EventAggregator;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;

using UIFunc;

using SharedNetExam;

using NetExam.Events;

namespace NetExam.Controls
{
    /// <summary>
    /// Логика взаимодействия для GroupContainer.xaml
    /// </summary>
    public partial class GroupContainer : UserControl
    {
        [Dependency]
        public IGroupService GroupService { get; set; }
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public GroupContainer()
        {
            // Runs before InitializeComponent so that the [Dependency] services GroupService and
            // EventAggregator are set up on this instance before any handler in this class can
            // run.
            Dorleria.IA_Testing.UnityContainerExtensions.BuildUp(this);

            // Registered before InitializeComponent so the XAML loaded there can find this key;
            // the Russian text is used when no localized value exists.
            Resources.Add("GroupContainer.AddGroup", LocalizationService.Instance.GetValueOrDefault("GroupContainer.AddGroup", "Добавить группу"));

            this.InitializeComponent();

            // Insert code required on object creation below this point.

            BtnDel.Content = LocalizationService.Instance.GetValueOrDefault("GroupContainer.Del", "x");
            txGroupTitle.Text = LocalizationService.Instance.GetValueOrDefault("GroupContainer.GroupTitle", "Наименование группы:");
            txStartStudy.Text = LocalizationService.Instance.GetValueOrDefault("GroupContainer.StartStudy", "Дата начала обучения:");
            txEndStudy.Text = LocalizationService.Instance.GetValueOrDefault("GroupContainer.EndStudy", "Дата конца обучения:");
            BtnSave.Content = LocalizationService.Instance.GetValueOrDefault("GroupContainer.Save", "Сохранить");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("GroupContainer.Cancel", "Отменить");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsInDesignMode())
                return;

            Style styleNormal = App.Current.Resources["Expander"] as Style;
            Style styleFake = App.Current.Resources["Expander_Fake"] as Style;
            // The delete button's visibility picks the style: a visible button gets "Expander" and
            // a hidden one gets "Expander_Fake". Because the BtnDelVisibility setter always hides
            // the button, setting that property before Loaded selects the fake style.
            if (this.BtnDel.Visibility == Visibility.Visible)
            {
                expanderMain.Style = styleNormal;
            }
            else
            {
                expanderMain.Style = styleFake;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            Group curGroup = DataContext as Group;
            if (Controls.Crane.LessonControl.CanEditOrDeleteGroup(curGroup.Id) == false)
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupNoDeleteAndEdit_Crane, "");
                return;
            }
            if (string.IsNullOrWhiteSpace(this.tbName.Text))
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupInputName, "");
                return;
            }
            // Both dates are required and the start must be strictly earlier than the end, so a
            // start and end on the same day are rejected. A new group starts with both dates set
            // to now, so the user has to change at least one of them.
            if(this.dtBegin.SelectedDate == null || this.dtEnd.SelectedDate == null ||
                (this.dtBegin.SelectedDate != null && this.dtEnd.SelectedDate != null && this.dtBegin.SelectedDate.Value >= this.dtEnd.SelectedDate.Value))
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupInputDatesError, "");
                return;
            }
            // The duplicate check compares trimmed, upper-cased names among the current user's
            // non-archived groups and skips this group's own Id. For example, " Alpha " matches
            // "ALPHA", while saving a group under its unchanged name passes.
            if (App.Current.CurrentUser.InstructorsToGroupsLinks.Select(g => g.Group).Any(g => !g.IsArchive && 
              g.Name.ToUpper().Trim() == tbName.Text.ToUpper().Trim() && g.Id != curGroup.Id))
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupAlreadyExist, "");
                return;
            }

            // Until CommitEdit runs, curGroup still holds its old values, which is why the checks
            // above read the controls directly.
            bindingGroups.CommitEdit();

            // The name is trimmed after the commit so the stored name matches the trimmed form
            // used by the duplicate check.
            curGroup.Name = curGroup.Name.Trim();
            // A group created in expanderMain_Expanded is not stored yet. It is inserted with a
            // fresh Created time and linked to the current user, so later duplicate checks will
            // see it. Clearing DataContext makes the next expansion start a new blank Group.
            if (GroupService.Exists(curGroup.Id) == false)
            {
                curGroup.Created = DateTime.Now;
                GroupService.Insert(curGroup, true);
                curGroup.InstructorsToGroupsLinks.Add(

                    new InstructorsToGroupsLink
                    {
                        Id = Guid.NewGuid(),
                        Group = curGroup,
                        Instructor = App.Current.CurrentUser
                    }
                );
                this.DataContext = null;
            }
            // One SaveChanges call stores both a newly inserted group and the edits to an existing
            // one.
            GroupService.SaveChanges();
            this.expanderMain.IsExpanded = false;

            EventAggregator.GetEvent<GroupsUpdatedEvent>().Publish();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only collapses; the collapse handler then restores the fields from the
            // unchanged Group.
            this.expanderMain.IsExpanded = false;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            Group group = DataContext as Group;
            bool res = false;
            if (Controls.Crane.LessonControl.CanEditOrDeleteGroup(group.Id) == false)
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupNoDeleteAndEdit_Crane, "");
                return;
            }

            if (group == Lesson.Group || Lesson.Group == null)
            {
                if(res == true)
                {
                    MsgWindow.Show(Common.NetExam.MessageText.GroupNoDelete, "");
                    return;
                }
            }

            if (group != null)
            {
                // After confirmation, the group and each of its students are marked archived,
                // which soft-deletes them. ReloadSudents in GroupControl hides archived students.
                if (MsgWindow.Show(Common.NetExam.MessageText.GroupDeleteQuestion, "", MsgWindowType.YesNoWindow) == true)
                {
                    group.Students.ToList().ForEach
                        (s => { s.IsArchive = true;  }
                        );
                    group.IsArchive = true;
                    GroupService.SaveChanges();
                    Controls.GroupControl.Current.ReloadGroups();
                }
            }

            // The lesson control's group list is refilled only when no lesson has a client with a
            // Ticket or Theory set; otherwise it is left as it is.
            if (Controls.Crane.LessonControl.Current.Lessons.Any(l =>
            { 
                var client = l.GetClient();
                return client != null && (client.Ticket != null || client.Theory != null);
            }) == false)
            {
                Controls.Crane.LessonControl.Current.FeedGroupList();
            }

            EventAggregator.GetEvent<GroupsUpdatedEvent>().Publish();
        }
        /// <summary>
        /// Any assignment hides the delete button, whatever value is given. When this is set before
        /// Loaded, it decides which expander style is used.
        /// </summary>
        public System.Windows.Visibility BtnDelVisibility
        {
            get { return BtnDel.Visibility; }
            set { BtnDel.Visibility = System.Windows.Visibility.Hidden; }
        }

        private void expanderMain_Expanded(object sender, RoutedEventArgs e)
        {
            // A null DataContext marks the add case: a new Group with a new Id, not archived, and
            // all three dates set to now.
            if(this.DataContext == null)
            {
                this.DataContext = new Group
                {
                    Id = Guid.NewGuid(),
                    IsArchive = false,
                    Created = DateTime.Now,
                    FromDate = DateTime.Now,
                    ToDate = DateTime.Now
                };
            }
            else
            {
                Group curGroup = DataContext as Group;
                // For an existing group the lesson control can refuse editing; the message is
                // shown and the expander is collapsed back.
                if (curGroup != null && Controls.Crane.LessonControl.CanEditOrDeleteGroup(curGroup.Id) == false)
                {
                    MsgWindow.Show(Common.NetExam.MessageText.GroupNoDeleteAndEdit_Crane, "");
                    e.Handled = true;
                    this.expanderMain.IsExpanded = false;
                }
            }
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // Pulls every binding in bindingGroups back from the source, so after a cancel the
            // fields show the Group's stored values again.
            this.bindingGroups.BindingExpressions.ToList().ForEach(b =>
            {
                b.UpdateTarget();
            });
        }

        private void Title_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement name = sender as FrameworkElement;
            UIFunctions.SelectListBoxItem(name);
        }
    }
}
