/*
 * Keeps a list of group view models and, for the selected group, a list of student view models in
 * step with two shared model collections. The constructor fills the group list and then listens,
 * through weak event subscriptions, for changes to the group and student collections; each change
 * rebuilds the group list, reselects the same group and then reconciles the student list. Choosing
 * a group writes it back to the group model, makes a fresh blank student view model for that
 * group, notifies the student model and refreshes the students. NewStudentCommand also produces
 * such a blank student view model, but only while a group is selected.
 */
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Models;
using NLog;
using System;
using System.Linq;

namespace Dorleria.NetExam.ViewModels
{
    public class GroupListViewModel : ViewModelBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Marked as a model below, so the group control model the view model wraps is reached
        /// through this property.
        /// </summary>
        public static readonly PropertyData GroupControlModelProperty = RegisterProperty("GroupControlModel", typeof(GroupControlModel));

        [Model]
        public GroupControlModel GroupControlModel
        {
            get => GetValue<GroupControlModel>(GroupControlModelProperty);
            // ReSharper disable once MemberCanBePrivate.Global
            private set => SetValue(GroupControlModelProperty, value);
        }

        public static readonly PropertyData GroupListProperty = RegisterProperty("GroupViewModelList", typeof(FastObservableCollection<GroupViewModel>), () => new FastObservableCollection<GroupViewModel>());

        public FastObservableCollection<GroupViewModel> GroupViewModelList
        {
            get => GetValue<FastObservableCollection<GroupViewModel>>(GroupListProperty);
            set => SetValue(GroupListProperty, value);
        }

        /// <summary>
        /// The change callback does nothing when the new value is null, so clearing the selection
        /// leaves the student list as it is; UpdateStudentList is the path that empties it. Its
        /// order matters: the model's selected group is set before the student model is notified
        /// and the list is refreshed.
        /// </summary>
        public static readonly PropertyData SelectedGroupProperty = RegisterProperty("SelectedGroup", typeof(GroupViewModel), null, (sender, args) =>
        {
            if (sender is not GroupListViewModel { SelectedGroup: not null } viewModel)
            {
                return;
            }

            Logger.Trace("SelectedGroup");

            viewModel.GroupControlModel.SelectedGroup = viewModel.SelectedGroup.Group;
            // CreateAddStudentViewModel reads SelectedGroup.Id, which the null check above
            // guarantees.
            viewModel.AddingStudentViewModel = viewModel.CreateAddStudentViewModel();
            viewModel.StudentControlModel.OnGroupChanged();

            viewModel.UpdateStudentList();
        });

        public GroupViewModel SelectedGroup
        {
            get => GetValue<GroupViewModel>(SelectedGroupProperty);
            set => SetValue(SelectedGroupProperty, value);
        }

        public static readonly PropertyData ProductConfigurationProperty = RegisterProperty("ProductConfiguration", typeof(IProductConfiguration));

        public IProductConfiguration ProductConfiguration
        {
            get => GetValue<IProductConfiguration>(ProductConfigurationProperty);
            set => SetValue(ProductConfigurationProperty, value);
        }

        public static readonly PropertyData AddingStudentViewModelProperty = RegisterProperty("AddingStudentViewModel", typeof(StudentViewModel));

        public StudentViewModel AddingStudentViewModel
        {
            get => GetValue<StudentViewModel>(AddingStudentViewModelProperty);
            set => SetValue(AddingStudentViewModelProperty, value);
        }

        public static readonly PropertyData AddGroupViewModelProperty = RegisterProperty("AddingGroupViewModel", typeof(GroupViewModel));

        public GroupViewModel AddingGroupViewModel
        {
            get => GetValue<GroupViewModel>(AddGroupViewModelProperty);
            set => SetValue(AddGroupViewModelProperty, value);
        }

        public static readonly PropertyData StudentControlModelProperty = RegisterProperty("StudentControlModel", typeof(StudentControlModel));

        [Model]
        public StudentControlModel StudentControlModel
        {
            get { return GetValue<StudentControlModel>(StudentControlModelProperty); }
            // ReSharper disable once MemberCanBePrivate.Global
            private set { SetValue(StudentControlModelProperty, value); }
        }

        public static readonly PropertyData StudentViewModelListProperty = RegisterProperty("StudentViewModelList", typeof(FastObservableCollection<StudentViewModel>), () => new FastObservableCollection<StudentViewModel>());
        public FastObservableCollection<StudentViewModel> StudentViewModelList
        {
            get => GetValue<FastObservableCollection<StudentViewModel>>(StudentViewModelListProperty);
            set => SetValue(StudentViewModelListProperty, value);
        }

        /// <summary>
        /// Built on first access and reused after that.
        /// </summary>
        private Command<StudentViewModel> _newStudentCommand;
        public Command<StudentViewModel> NewStudentCommand => _newStudentCommand ??= new Command<StudentViewModel>(NewStudent);

        /// <summary>
        /// Leaves every model property null; only the design-time subclass calls it directly.
        /// </summary>
        protected GroupListViewModel()
            : base()
        {
        }

        public GroupListViewModel(GroupControlModel groupControlModel, IProductConfiguration productConfiguration, StudentControlModel studentControlModel) : this()
        {
            // The models have to be assigned before UpdateGroupList runs, since it reads
            // GroupControlModel.GroupCollection.
            StudentControlModel = studentControlModel;
            GroupControlModel = groupControlModel;
            ProductConfiguration = productConfiguration;

            // The blank group view model is created with a single null argument, which stands for
            // no group model.
            AddingGroupViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<GroupViewModel>(new object[] { null });
            Argument.IsNotNull(() => AddingGroupViewModel);

            // The groups are filled once here, before the subscriptions below; later refreshes
            // come from the collection events.
            UpdateGroupList();

            // Weak subscriptions, so these model collections do not keep this view model alive.
            WeakEventListener<GroupListViewModel, FastObservableCollection<GroupModel>, EventArgs>.SubscribeToWeakEvent(
                this, groupControlModel.GroupCollection, "CollectionChanged",
                new WeakEventListener<GroupListViewModel, FastObservableCollection<GroupModel>, EventArgs>.OpenInstanceHandler(GroupsChangedEvent));

            WeakEventListener<GroupListViewModel, FastObservableCollection<StudentModel>, EventArgs>.SubscribeToWeakEvent(
                this, studentControlModel.StudentCollection, "CollectionChanged",
                new WeakEventListener<GroupListViewModel, FastObservableCollection<StudentModel>, EventArgs>.OpenInstanceHandler(StudentsChangedEvent));
        }

        /// <summary>
        /// Open-instance handler: the listener passes the subscribed view model in as model, and
        /// that object is the one updated. The group list is rebuilt first, so the student refresh
        /// sees the reselected group or a null one.
        /// </summary>
        private void GroupsChangedEvent(GroupListViewModel model, object sender, EventArgs e)
        {
            model.UpdateGroupList();
            model.UpdateStudentList();
        }

        private void StudentsChangedEvent(GroupListViewModel model, object sender, EventArgs e)
        {
            model.UpdateStudentList();
        }

        public override string Title => "GroupListViewModel view model.";

        /// <summary>
        /// Runs only when the command argument is null or has no Name and a group is selected; any
        /// other call does nothing.
        /// </summary>
        private void NewStudent(StudentViewModel studentViewModel)
        {
            if (studentViewModel?.Name == null && SelectedGroup != null)
            {
                Logger.Info("Добавить курсанта");
                AddingStudentViewModel = CreateAddStudentViewModel();
                AddingStudentViewModel.IsExpanded = true;
                Argument.IsNotNull("GroupListViewModel.AddingStudentViewModel", AddingStudentViewModel);
            }
        }

        /// <summary>
        /// Creates a student view model with no student model for the selected group; callers must
        /// make sure SelectedGroup is not null.
        /// </summary>
        private StudentViewModel CreateAddStudentViewModel()
        {
            return TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentViewModel>(null, SelectedGroup.Id);
        }

        /// <summary>
        /// Reconciles in place rather than rebuilding. Example: the list holds A and B and the
        /// collection holds B and C; A is removed, B is kept, and a new view model is added for C.
        /// Entries whose Student is null are never removed. New entries are added in upper-cased
        /// name order among themselves, after the entries already in the list.
        /// </summary>
        private void UpdateStudentList()
        {
            if (SelectedGroup == null)
            {
                StudentViewModelList.Clear();
                return;
            }

            using (StudentViewModelList.SuspendChangeNotifications())
            {
                // Deferred query, so every Contains call below enumerates the current student
                // collection again.
                var oldStudentIds = StudentControlModel.StudentCollection.Select(s => s.Id);

                var studentsToRemove = StudentViewModelList.Where(s => s.Student != null && !oldStudentIds.Contains(s.Student.Id)).ToList();
                StudentViewModelList.RemoveItems(studentsToRemove);

                // Materialized after the removals, so only students that are still present count
                // as existing.
                var studentsIds =
                    StudentViewModelList.Where(w => w.Student != null)
                        .Select(s => s.Student.Id)
                        .ToList();

                StudentViewModelList.AddItems(
                    StudentControlModel.StudentCollection.Where(w => !studentsIds.Contains(w.Id))
                        .OrderBy((StudentModel s) => s.Name.ToUpper())
                        .Select((StudentModel s) => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentViewModel>(s, SelectedGroup.Id)));
            }
        }

        /// <summary>
        /// The selected group model is captured before the rebuild, because ReplaceRange swaps in
        /// new view model instances.
        /// </summary>
        private void UpdateGroupList()
        {
            var selectedGroup = SelectedGroup?.Group;

            using (GroupViewModelList.SuspendChangeNotifications())
            {
                GroupViewModelList.ReplaceRange(
                    GroupControlModel.GroupCollection.Select((GroupModel groupModel) => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<GroupViewModel>(groupModel)));
            }

            if (selectedGroup != null)
            {
                // Matches on the model reference. If the group is gone this sets null; the
                // callback ignores null, and GroupsChangedEvent's following UpdateStudentList then
                // clears the students.
                SelectedGroup = GroupViewModelList.FirstOrDefault(g => g.Group == selectedGroup);
            }
        }
    }

    /// <summary>
    /// Design-time information for the <see cref="GroupListViewModel"/> view model.
    /// </summary>
    public class DesignTimeGroupListViewModel : GroupListViewModel
    {
        #region Constructors
        public DesignTimeGroupListViewModel()
            : base()
        {
        }
        #endregion
    }
}
