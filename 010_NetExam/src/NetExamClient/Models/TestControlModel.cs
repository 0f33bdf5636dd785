/*
 * Catel model tracking a test session: whether it has started, whether it is an exam, the current
 * Exam entity, and a list of per-client TestModel entries. CreateTestModel builds a ClientModel
 * for a client id, wraps it in a TestModel and appends it, while RemoveTest and ClearTests shrink
 * the list. The list methods never touch IsStarted, IsExam or CurrentExam.
 */
namespace Dorleria.NetExam.Models
{
    using System.Security.Principal;

    using Catel.Collections;
    using Catel.Data;
    using Dorleria.NetExam.DB.Entities;
    using NetExam;
    using NetExam.Annotations;
    using NetExamService;
    using NLog;

    public class TestControlModel : ModelBase
    {
        public TestControlModel()
        {
        }

        public static readonly PropertyData IsStartedProperty = RegisterProperty(nameof(IsStarted), typeof(bool));

        public bool IsStarted
        {
            get { return GetValue<bool>(IsStartedProperty); }
            set { SetValue(IsStartedProperty, value); }
        }

        public static readonly PropertyData IsExamProperty = RegisterProperty(nameof(IsExam), typeof(bool));

        public bool IsExam
        {
            get { return GetValue<bool>(IsExamProperty); }
            set { SetValue(IsExamProperty, value); }
        }

        public static readonly PropertyData CurrentExamProperty = RegisterProperty(nameof(CurrentExam), typeof(Exam));

        public Exam CurrentExam
        {
            get { return GetValue<Exam>(CurrentExamProperty); }
            set { SetValue(CurrentExamProperty, value); }
        }

        /// <summary>
        /// The default factory gives each instance its own empty collection, so TestList is
        /// non-null unless someone assigns null.
        /// </summary>
        public static readonly PropertyData TestListProperty = RegisterProperty(nameof(TestList), typeof(FastObservableCollection<TestModel>), () => new FastObservableCollection<TestModel>());

        [NotNull]
        public FastObservableCollection<TestModel> TestList
        {
            get { return GetValue<FastObservableCollection<TestModel>>(TestListProperty); }
            set { SetValue(TestListProperty, value); }
        }

        /// <summary>
        /// Each call appends a new entry, even for a client id already in the list. The ClientModel
        /// constructor reads the client's PC identifier at this moment, so the entry reflects the
        /// client manager's state at creation time.
        /// </summary>
        public TestModel CreateTestModel(string clientId)
        {
            var testModel = new TestModel(new ClientModel(clientId));
            TestList.Add(testModel);
            return testModel;
        }

        public void RemoveTest(TestModel testModel)
        {
            // Removal is by reference, so the exact TestModel instance returned by CreateTestModel
            // must be passed.
            TestList.Remove(testModel);
        }

        public void ClearTests()
        {
            TestList.Clear();
        }
    }
}
