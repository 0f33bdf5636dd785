/*
 * Shows the non-archived groups and the students of the selected group. The last constructed
 * instance is exposed through the static Current, which other controls use to reload it or read
 * its selection. Reloading groups keeps the previous selection and then rebuilds the student list.
 */
namespace NetExam.Controls.Instructor.Groups
{
    using NetExam.DataAccess.DB.Entities;
    using NetExam.DB;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using NLog;
    using Logger = Dorleria.Utilities.Catalogizer.Logger;

    /// <summary>
    /// Логика взаимодействия для GroupControl.xaml
    /// </summary>
    public partial class GroupControl : UserControl
    {
        /// <summary>
        /// Set in the constructor, so each new GroupControl replaces the previous one as Current.
        /// </summary>
        private static GroupControl thisControl;

        public static GroupControl Current
        {
            get { return thisControl; }
        }

        public GroupControl()
        {
            InitializeComponent();

            txListGroup.Text = Common.Language.Instance.Get("GroupControl.ListGroup", "Список групп");
            txListStudents.Text = Common.Language.Instance.Get("GroupControl.ListStudents", "Список кандидатов");

            thisControl = this;

            // Exceptions from the first load are swallowed, so the control still appears, with
            // empty lists.
            try
            {
                ReloadGroups();
            }
            catch (Exception)
            {
            }
        }

        public void ReloadGroups()
        {
            var select = lvGroups.SelectedItem as Group;

            lvGroups.ItemsSource = Database.GroupsNoAchive;

            if (select != null)
            {
                // The previously selected object is put back after the new ItemsSource is set, so
                // a reload after saving or deleting keeps the user's place.
                lvGroups.SelectedItem = select;
            }

            ReloadSudents();
        }

        internal void ReloadSudents()
        {
            var group = lvGroups.SelectedItem as Group;
            if (group != null)
            {
                // Lists only non-archived students, ordered by last name ignoring case. With no
                // group selected, the list is cleared.
                lvStudents.ItemsSource = (from s in @group.Students where s.IsArchive == false select s).OrderBy(s => s.lastName.ToUpper());
            }
            else
            {
                lvStudents.ItemsSource = null;
            }
        }

        private void lvGroups_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ReloadSudents();
        }
    }
}
