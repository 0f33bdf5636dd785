/*
 * A WPF control's code-behind plus a Catel view model that keeps StudentList filtered by the
 * chosen question category and group. Setting Category or Group fires a static change handler,
 * which calls UpdateStudentListBySelectedCategoryAndGroup on the instance. That method reads the
 * database's StudentCategories and Students through Database.Entity and refills the existing
 * collection in place. SelectedStudent, ClientIsAccessible and ClientState are plain stored
 * properties with no logic of their own here.
 */
namespace Dorleria.NetExam.Controls.Tests
{
    using System.Linq;
    using System.Windows.Controls;
    using Catel.Collections;
    using Catel.Data;
    using Catel.MVVM;
    using DB;
    using DB.Entities;

    /// <summary>
    /// Interaction logic for TestSlot.xaml
    /// </summary>
    public partial class TestSlot
    {
        public TestSlot()
        {
            InitializeComponent();
        }
    }

    public class TestViewModel : ViewModelBase
    {
        /// <summary>
        /// Category is stored through SetValue, like every property here. Until Group is also set,
        /// any refresh of the list leaves StudentList empty.
        /// </summary>
        public TestViewModel(QuestionCategory category)
        {
            Category = category;
        }

        public override string Title => "Test view model.";

        public FastObservableCollection<Student> StudentList
        {
            get => GetValue<FastObservableCollection<Student>>(StudentListProperty);
            set => SetValue(StudentListProperty, value);
        }

        /// <summary>
        /// The default factory gives each instance its own empty collection. This lets the update
        /// method call Clear or ReplaceRange on it without creating one first.
        /// </summary>
        public static readonly PropertyData StudentListProperty = RegisterProperty(nameof(StudentList),
                                                                                   typeof(
                                                                                       FastObservableCollection<
                                                                                           Student>),
                                                                                   () => new FastObservableCollection
                                                                                       <Student>(), propertySpecific:
                                                                                   true);

        public Student SelectedStudent
        {
            get => GetValue<Student>(SelectedStudentProperty);
            set => SetValue(SelectedStudentProperty, value);
        }

        public static readonly PropertyData SelectedStudentProperty = RegisterProperty(nameof(SelectedStudent),
                                                                                       typeof(Student),
                                                                                       propertySpecific: true);

        public Group Group
        {
            get => GetValue<Group>(GroupProperty);
            set => SetValue(GroupProperty, value);
        }

        /// <summary>
        /// The change callback makes assigning a new Group rebuild the student list.
        /// </summary>
        public static readonly PropertyData GroupProperty =
            RegisterProperty(nameof(Group), typeof(Group), null, GroupPropertyChangedHandler,
                             propertySpecific: true);

        private static void GroupPropertyChangedHandler(object sender,
                                                        AdvancedPropertyChangedEventArgs
                                                            advancedPropertyChangedEventArgs)
        {
            // The handler is static and shared by all instances, so the target comes from sender.
            // Any other sender type is ignored.
            var model = sender as TestViewModel;
            if (model == null)
            {
                return;
            }

            model.UpdateStudentListBySelectedCategoryAndGroup();
        }

        public QuestionCategory Category
        {
            get => GetValue<QuestionCategory>(CategoryProperty);
            set => SetValue(CategoryProperty, value);
        }

        public bool ClientIsAccessible
        {
            get => GetValue<bool>(ClientIsAccessibleProperty);
            set => SetValue(ClientIsAccessibleProperty, value);
        }

        public static readonly PropertyData ClientIsAccessibleProperty = RegisterProperty(nameof(ClientIsAccessible),
                                                                                          typeof(bool),
                                                                                          propertySpecific: true);

        /// <summary>
        /// As with Group, a change of category rebuilds the student list through its callback.
        /// </summary>
        public static readonly PropertyData CategoryProperty =
            RegisterProperty(nameof(Category), typeof(QuestionCategory), null,
                             CategoryChangedEventHandler, propertySpecific: true);

        private static void CategoryChangedEventHandler(object sender,
                                                        AdvancedPropertyChangedEventArgs
                                                            advancedPropertyChangedEventArgs)
        {
            var model = sender as TestViewModel;
            if (model == null)
            {
                return;
            }

            model.UpdateStudentListBySelectedCategoryAndGroup();
        }

        public ClientStateViewModel ClientState
        {
            get => GetValue<ClientStateViewModel>(ClientStateProperty);
            set => SetValue(ClientStateProperty, value);
        }

        /// <summary>
        /// Each instance starts with its own new ClientStateViewModel rather than null.
        /// </summary>
        public static readonly PropertyData ClientStateProperty = RegisterProperty(nameof(ClientState),
                                                                                   typeof(ClientStateViewModel),
                                                                                   () => new ClientStateViewModel(),
                                                                                   propertySpecific: true);

        /// <summary>
        /// Rebuilds StudentList from two database queries. First it finds the student categories
        /// linked to the chosen question category. Then it keeps the students in one of those
        /// categories who also belong to the chosen group.
        /// </summary>
        private void UpdateStudentListBySelectedCategoryAndGroup()
        {
            // If either selection is missing, the list is emptied rather than left holding
            // students from an earlier selection.
            if (Category is null || Group == null)
            {
                StudentList.Clear();
                return;
            }

            // Collects the Id of each student category whose TicketCategoryId equals Category.Id.
            // For example, if student categories 1 and 3 point at category 5, choosing category 5
            // yields {1, 3}.
            var studentCategories =
                Database.Entity.StudentCategories.Where(item => item.TicketCategoryId == Category.Id
                                                       ).Select(item => item.Id);
            // A student passes only when its CategoryType is among those ids and its GroupId
            // equals Group.Id. With ids {1, 3}, a student with CategoryType 3 in group 7 appears
            // for group 7, but not for group 8.
            var filteredStudents = Database.Entity.Students.Where(item => studentCategories.Contains(item.CategoryType)
                                                                       && item.GroupId
                                                                       == Group.Id
                                                                 );
            // The contents of the existing collection are replaced, so anything bound to
            // StudentList keeps watching the same instance.
            StudentList.ReplaceRange(filteredStudents);
        }
    }
}
