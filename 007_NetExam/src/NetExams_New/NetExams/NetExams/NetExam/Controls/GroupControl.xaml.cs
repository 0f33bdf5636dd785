/*
 * Lists the current user's active groups and the non-archived students of the selected group. The
 * most recently constructed instance is exposed through the static Current, so GroupContainer can
 * call ReloadGroups directly. The list also reloads on Loaded and on each GroupsUpdatedEvent. A
 * reload replaces the group list, reapplies the previous selection, and then refreshes the student
 * list for whatever selection results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using Microsoft.Practices.Unity;

using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Infrastructure.Extensions;
using Dorleria.NetExam.Shared;
using Common.Extensions;

using Dorleria.Toolkit.Patterns.EventAggregator;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;

using SharedNetExam;

using NetExam.Events;

namespace NetExam.Controls
{
    /// <summary>
    /// Логика взаимодействия для GroupControl.xaml
    /// </summary>
    public partial class GroupControl : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; each constructor overwrites it.
        /// </summary>
        static GroupControl _thisControl = null;
        public static GroupControl Current
        {
            get
            {
                return _thisControl;
            }
        }
        [Dependency]
        public IGroupService GroupService { get; set; }
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public GroupControl()
        {
            Dorleria.IA_Testing.UnityContainerExtensions.BuildUp(this);

            this.InitializeComponent();
            txListGroup.Text = LocalizationService.Instance.GetValueOrDefault("GroupControl.ListGroup", "Список групп");
            txListStudents.Text = LocalizationService.Instance.GetValueOrDefault("GroupControl.ListStudentsCrane", "Список кандидатов");

            _thisControl = this;

            this.Loaded += GroupControl_Loaded;
            // The subscription is made only outside design mode. Each publish, such as from a
            // GroupContainer save or delete, reruns ReloadGroups.
            if (this.IsInDesignMode() == false)
            {
                EventAggregator.GetEvent<GroupsUpdatedEvent>().Subscribe(this.ReloadGroups);
            }
        }

        private void GroupControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Exceptions from the first load are caught and ignored, so a failed load leaves the
            // list unfilled without any message.
            try
            {
                this.ReloadGroups();
            }
            catch (Exception)
            {
            }
        }
        public void ReloadGroups()
        {
            // The selected group is saved before ItemsSource is replaced, then assigned back so
            // the user's selection can carry over the reload.
            Group group = lvGroups.SelectedItem as Group;
            lvGroups.ItemsSource = GroupService.SelectActiveGroups(App.Current.CurrentUser).ToList();

            if (group != null)
            {
                lvGroups.SelectedItem = group;
            }
            ReloadSudents();
        }

        internal void ReloadSudents()
        {
            Group group = lvGroups.SelectedItem as Group;
            if (group != null)
            {
                // Only non-archived students are shown, sorted by upper-cased name so the order
                // ignores case. When no group is selected, the student list is cleared.
                lvStudents.ItemsSource = group.Students.Where(s => !s.IsArchive).OrderBy(s => s.Name.ToUpper()).ToList();
            }
            else
            {
                lvStudents.ItemsSource = null;
            }
        }

        private void lvGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReloadSudents();
        }
    }
}
