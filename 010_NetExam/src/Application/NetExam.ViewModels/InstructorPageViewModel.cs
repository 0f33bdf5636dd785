/*
 * Instructor page view model that builds four child view models (group list, test control, test
 * list and test editor) through Catel's TypeFactory. It keeps them, plus the injected
 * InstructorPageControlModel, in registered Catel properties that the view can bind to. The
 * constructor fills every property and then asserts that none is null, so a failed resolution
 * stops construction.
 */
namespace Dorleria.NetExam.ViewModels
{
    using Catel;
    using Catel.Data;
    using Catel.IoC;
    using Catel.MVVM;

    using Models;

    public class InstructorPageViewModel : ViewModelBase
    {
        #region Свойства

        public override string Title => "InstructorPage view model.";

        /// <summary>
        /// Модель Вьюмодели Группы
        /// </summary>
        public ViewModelBase GroupViewModel
        {
            // Declared as ViewModelBase, although the constructor stores a GroupListViewModel
            // here; the registration below uses the same base type, so any view model can be
            // assigned.
            get { return GetValue<ViewModelBase>(GroupViewModelProperty); }
            set { SetValue(GroupViewModelProperty, value); }
        }

        /// <summary>
        /// Модель Вьюмодели управления тестами
        /// </summary>
        public TestControlViewModel TestControlViewModel
        {
            get { return GetValue<TestControlViewModel>(TestControlViewModelProperty); }
            set { SetValue(TestControlViewModelProperty, value); }
        }

        /// <summary>
        /// Модель Вьюмодели списка тестов
        /// </summary>
        public TestListViewModel TestListViewModel
        {
            get { return GetValue<TestListViewModel>(TestListViewModelProperty); }
            set { SetValue(TestListViewModelProperty, value); }
        }

        /// <summary>
        /// Модель Вьюмодели списка вопросов
        /// </summary>
        public TestEditorViewModel TestEditorViewModel
        {
            get { return GetValue<TestEditorViewModel>(TestEditorViewModelProperty); }
            set { SetValue(TestEditorViewModelProperty, value); }
        }

        /// <summary>
        /// Модель управляющая страницей инструктора
        /// </summary>
        public InstructorPageControlModel InstructorPageControlModel
        {
            get { return GetValue<InstructorPageControlModel>(InstructorPageControlModelProperty); }
            set { SetValue(InstructorPageControlModelProperty, value); }
        }

        #endregion

        public InstructorPageViewModel(InstructorPageControlModel instructorPageControlModel)
        {
            // CreateInstanceWithParametersAndAutoCompletion fills each constructor parameter of
            // the child from the service locator. This is how the children can receive the same
            // registered control models as this page.
            GroupViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<GroupListViewModel>();

            TestControlViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestControlViewModel>();

            TestListViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestListViewModel>();

            TestEditorViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TestEditorViewModel>();

            InstructorPageControlModel = instructorPageControlModel;

            // The checks run after assignment and read back the stored properties, so they verify
            // what bindings will see; Argument.IsNotNull throws ArgumentNullException on the first
            // null it meets.
            Argument.IsNotNull(() => GroupViewModel);
            Argument.IsNotNull(() => TestControlViewModel);
            Argument.IsNotNull(() => TestListViewModel);
            Argument.IsNotNull(() => TestEditorViewModel); 
            Argument.IsNotNull(() => InstructorPageControlModel);
        }

        #region PropertyData

        /// <summary>
        /// Each registered type must accept what its setter stores; GroupViewModel is registered as
        /// ViewModelBase so it can hold the group list view model.
        /// </summary>
        public static readonly PropertyData GroupViewModelProperty = RegisterProperty(nameof(GroupViewModel), typeof(ViewModelBase), null);
        public static readonly PropertyData TestControlViewModelProperty = RegisterProperty(nameof(TestControlViewModel), typeof(TestControlViewModel), null);
        public static readonly PropertyData TestListViewModelProperty = RegisterProperty(nameof(TestListViewModel), typeof(TestListViewModel), null);
        public static readonly PropertyData TestEditorViewModelProperty = RegisterProperty(nameof(TestEditorViewModel), typeof(TestEditorViewModel), null);
        public static readonly PropertyData InstructorPageControlModelProperty = RegisterProperty(nameof(InstructorPageControlModel), typeof(InstructorPageControlModel), null);

        #endregion
    }
}
