/*
 * Shows the questions for the current selection. QuestionsCollection and SelectedQuestion are
 * mapped through ViewModelToModel onto the same-named properties of the TestListControlModel
 * passed in. As a result, this view model holds no list of its own, and choosing a question here
 * is reflected in that shared model.
 */
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Models;

namespace Dorleria.NetExam.ViewModels {
  public class TestQuestionListViewModel : ViewModelBase {
    public static readonly PropertyData QuestionsCollectionProperty = RegisterProperty(nameof(QuestionsCollection), typeof(FastObservableCollection<QuestionViewModel>), () => new FastObservableCollection<QuestionViewModel>());
    public static readonly PropertyData SelectedQuestionProperty = RegisterProperty(nameof(SelectedQuestion), typeof(QuestionViewModel));
    public static readonly PropertyData TestListControlModelProperty = RegisterProperty(nameof(TestListControlModel), typeof(TestListControlModel));

    public TestQuestionListViewModel(TestListControlModel testListControlModel) {
      TestListControlModel = testListControlModel;
    }

    /// <summary>
    /// The mapping finds its model through the property named by nameof(TestListControlModel),
    /// which is marked with Model below.
    /// </summary>
    [ViewModelToModel(nameof(TestListControlModel))]
    public FastObservableCollection<QuestionViewModel> QuestionsCollection {
      get => GetValue<FastObservableCollection<QuestionViewModel>>(QuestionsCollectionProperty);
      set => SetValue(QuestionsCollectionProperty, value);
    }
    
    [ViewModelToModel(nameof(TestListControlModel))]
    public QuestionViewModel SelectedQuestion {
      get => GetValue<QuestionViewModel>(SelectedQuestionProperty);
      set => SetValue(SelectedQuestionProperty, value);
    }

    [Model]
    public TestListControlModel TestListControlModel {
      get => GetValue<TestListControlModel>(TestListControlModelProperty);
      private set => SetValue(TestListControlModelProperty, value);
    }
  }
}
