/*
 * Catel view model for one answer option of a test question. The AnswerContract passed in is its
 * model, and AnswerText and IsCorrect are mapped to the contract's properties of the same names,
 * so they read from and write through to it.
 */
using Catel.Data;
using Catel.MVVM;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls.Tests
{
    /// <summary>Вариант ответа на вопрос теста.</summary>
    public class AnswerViewModel : ViewModelBase
    {
        public static readonly PropertyData AnswerContractProperty = RegisterProperty(nameof(AnswerContract), typeof(AnswerContract));
        public static readonly PropertyData AnswerTextProperty = RegisterProperty(nameof(AnswerText), typeof(string));
        public static readonly PropertyData IsCorrectProperty = RegisterProperty(nameof(IsCorrect), typeof(bool));

        public AnswerViewModel(AnswerContract answerContract)
        {
            AnswerContract = answerContract;
        }

        /// <summary>
        /// The Model attribute lets Catel map the properties below to this object; the private
        /// setter leaves the constructor as the only place it is set.
        /// </summary>
        [Model]
        public AnswerContract AnswerContract
        {
            get { return GetValue<AnswerContract>(AnswerContractProperty); }
            private set { SetValue(AnswerContractProperty, value); }
        }

        /// <summary>
        /// The model is named here by a string, so renaming AnswerContract requires changing this
        /// text too.
        /// </summary>
        [ViewModelToModel("AnswerContract")]
        public string AnswerText
        {
            get { return GetValue<string>(AnswerTextProperty); }
            set { SetValue(AnswerTextProperty, value); }
        }

        [ViewModelToModel("AnswerContract")]
        public bool IsCorrect
        {
            get { return GetValue<bool>(IsCorrectProperty); }
            set { SetValue(IsCorrectProperty, value); }
        }
    }
}
