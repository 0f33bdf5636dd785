/*
 * Shows the group list and, for the selected group, its students that are not archived, sorted by
 * upper-cased name. The instance publishes itself as the static Current so other controls can call
 * ReloadGroups after changing groups. Selection changes and reloads both end in ReloadSudents,
 * which also keeps the view model's SelectedGroup in step.
 */
using System.Linq;
using System.Windows.Controls;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit.WPF.Localization;
using Catel.IoC;

namespace Dorleria.NetExam.Controls.Instructor.Groups
{
    /// <summary>
    /// Interaction logic for GroupControl.xaml
    /// </summary>
    public partial class GroupControl
    {

        public GroupControl()
        {
            InitializeComponent();

            _groupService = Catel.IoC.ServiceLocator.Default.ResolveType<IGroupService>();

            txListGroup.Text = LocalizationService.Instance.GetValueOrDefault("GroupControl.ListGroup", "Список групп");
            txListStudents.Text = LocalizationService.Instance.GetValueOrDefault("GroupControl.ListStudents", "Список курсантов"); 

            Current = this;

            try
            {
                // Any failure of the first load is swallowed so the control is still constructed.
                ReloadGroups();
            }
            catch { }
        }


        static GroupControl()
        {
            Current = null;
        }

        public static GroupControl Current { get; private set; }

        public void ReloadGroups()
        {
            var cur = lvGroups.SelectedItem as Group;

            (DataContext as GroupListViewModel)?.GroupControlModel.UpdateCollection();
            lvGroups.ItemsSource = _groupService.GetGroups();

            // Selection is restored only if the reloaded list holds an item equal to the
            // previously selected one.
            if (cur != null) lvGroups.SelectedItem = cur;

            ReloadSudents();
        }

        internal void ReloadSudents()
        {
            var gr = (lvGroups.SelectedItem as Group);
            var viewModel = DataContext as GroupListViewModel;

            // Matched by Id because the view model list holds different objects; with no selection
            // the result is null.
            if (viewModel != null) viewModel.SelectedGroup = viewModel.GroupViewModelList.FirstOrDefault(g => g.Id == gr?.Id);

            if (gr != null)
            { 
                lvStudents.ItemsSource = gr.Students.Where(s => !s.IsArchive).OrderBy(s => s.Name.ToUpper());
            }
            else
            {
                lvStudents.ItemsSource = null;
            }
        }

        private readonly IGroupService _groupService;
        private void lvGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReloadSudents();
        }
    }
}
