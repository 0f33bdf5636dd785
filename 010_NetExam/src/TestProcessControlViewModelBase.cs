/*
 * Backs a running test. Each TestingBlock is wrapped in a question block view model of the generic
 * type, built with the test type and the answer-shuffle flag, and TestingBlockList is kept
 * index-aligned with QuestionBlockListViewModel. Callers read answers back as QuestionContract
 * sequences, for one block or for all of them, and may append a bonus block during the test. On
 * closing, both lists are emptied and released.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Catel;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.TestGenerator;
using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.ViewModels {
  public class TestProcessControlViewModelBase<TQuestionBlockViewModel> : ViewModelBase where TQuestionBlockViewModel : QuestionBlockViewModel {
    private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    public static readonly PropertyData QuestionBlockListViewModelProperty = RegisterProperty(nameof(QuestionBlockListViewModel), typeof(FastObservableCollection<QuestionBlockViewModel>), () => new FastObservableCollection<QuestionBlockViewModel>());
    public static readonly PropertyData TestingBlockListProperty = RegisterProperty(nameof(TestingBlockList), typeof(IList<TestingBlock>));

    protected TestProcessControlViewModelBase() { }

    /// <summary>
    /// One block view model is created per testing block, in list order, so index i refers to the
    /// same block in both collections.
    /// </summary>
    public TestProcessControlViewModelBase(IList<TestingBlock> testingBlockList,
      ETestTypes testType, bool shuffleAnswersOnClientSide) {
      TestingBlockList = testingBlockList;
      using (QuestionBlockListViewModel.SuspendChangeNotifications()) {
        foreach (var testing in TestingBlockList)
          QuestionBlockListViewModel.Add(TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TQuestionBlockViewModel>(testing, testType, shuffleAnswersOnClientSide));
      }
    }

    public FastObservableCollection<QuestionBlockViewModel> QuestionBlockListViewModel {
      get { return GetValue<FastObservableCollection<QuestionBlockViewModel>>(QuestionBlockListViewModelProperty); }
      set { SetValue(QuestionBlockListViewModelProperty, value); }
    }

    [Model]
    public IList<TestingBlock> TestingBlockList {
      get { return GetValue<IList<TestingBlock>>(TestingBlockListProperty); }
      protected set { SetValue(TestingBlockListProperty, value); }
    }

    #region Methods
    /// <summary>
    /// An index past the end returns an empty list instead of throwing. Example: with 3 blocks,
    /// index 3 gives no contracts, while index 2 gives the third block's contracts.
    /// </summary>
    public IEnumerable<QuestionContract> GetQuestionContracts(int blockIndex) {
      Logger.Debug($"GetQuestionContracts({blockIndex})");
      if (blockIndex > QuestionBlockListViewModel.Count - 1)
        return new List<QuestionContract>();
      return QuestionBlockListViewModel[blockIndex].GetQuestionContracts();
    }

    public IEnumerable<QuestionContract> GetQuestionContracts() {
      Logger.Debug("GetQuestionContracts()");
      // Concatenates the contracts of all blocks in block order. The sequence is lazy, so the
      // blocks are read when it is enumerated, not when this method is called.
      return QuestionBlockListViewModel.SelectMany(q => q.GetQuestionContracts());
    }
    
    /// <summary>
    /// Appends to both lists, just as the constructor fills them, so the indices stay aligned and
    /// the bonus block becomes the last index.
    /// </summary>
    public void AddBonusQuestions(TestingBlock bonusTicketBlock, ETestTypes testType, bool shuffleAnswersOnClientSide) {
      TestingBlockList.Add(bonusTicketBlock);
      using (QuestionBlockListViewModel.SuspendChangeNotifications()) {
        var vm = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<TQuestionBlockViewModel>(bonusTicketBlock, testType, shuffleAnswersOnClientSide);
        QuestionBlockListViewModel.Add(vm);
      }
    }

    /// <summary>
    /// Each block view model is asked to close, then both lists are cleared and set to null. The
    /// contract and bonus methods therefore must not be called after closing.
    /// </summary>
    protected override Task OnClosingAsync() {
      foreach (QuestionBlockViewModel vm in QuestionBlockListViewModel) {
        vm.CloseViewModelAsync(true);
      }
      QuestionBlockListViewModel.Clear();
      QuestionBlockListViewModel = null;

      TestingBlockList.Clear();
      TestingBlockList = null;
      return base.OnClosingAsync();
    }
    #endregion
  }

  /// <summary>
  /// Design-time subclass that uses the base question block type and the parameterless constructor.
  /// </summary>
  public class DesignTimeTestProcessControlViewModelBase : TestProcessControlViewModelBase<QuestionBlockViewModel> { }
}
