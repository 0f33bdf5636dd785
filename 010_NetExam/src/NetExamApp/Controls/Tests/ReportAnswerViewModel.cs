using Catel.Data;
using Catel.MVVM;
using System.Threading.Tasks;
using Dorleria.NetExam.DB.Entities;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls.Tests
{
    public class ReportAnswerViewModel : ViewModelBase
    {
        public ReportAnswerViewModel(AnswerContract answerContract)
        {
            Answer = new Answer() { Text = answerContract.AnswerText, IsCorrect = answerContract.IsCorrect };
            IsUserSelected = answerContract.IsUserSelected;
        }

        public ReportAnswerViewModel(Answer answer)
        {
            Answer = answer;
        }

        #region Model property

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model]
        public Answer Answer
        {
            get
            {
                return GetValue<Answer>(AnswerProperty);
            }

            private set
            {
                SetValue(AnswerProperty, value);
            }
        }

        /// <summary>
        /// Register the property so it is known in the class.
        /// </summary>
        public static readonly PropertyData AnswerProperty = RegisterProperty("Answer", typeof(Answer));

        #endregion

        #region AnswerText

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("Answer", "Text")]
        public string AnswerText
        {
            get { return GetValue<string>(AnswerTextProperty); }
            set { SetValue(AnswerTextProperty, value); }
        }

        /// <summary>
        /// Register the property so it is known in the class.
        /// </summary>
        public static readonly PropertyData AnswerTextProperty = RegisterProperty("AnswerText", typeof(string));

        #endregion

        #region IsCorrect

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("Answer")]
        public bool IsCorrect
        {
            get { return GetValue<bool>(IsCorrectProperty); }
            set { SetValue(IsCorrectProperty, value); }
        }

        /// <summary>
        /// Register the property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsCorrectProperty = RegisterProperty("IsCorrect", typeof(bool));

        #endregion

        #region IsUserSelected
        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public bool IsUserSelected
        {
            get { return GetValue<bool>(IsUserSelectedProperty); }
            set { SetValue(IsUserSelectedProperty, value); }
        }

        /// <summary>
        /// Register the property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsUserSelectedProperty = RegisterProperty("IsUserSelected", typeof(bool));
        #endregion
        protected override Task OnClosingAsync()
        {
            Answer = null;
            return base.OnClosingAsync();
        }
    }
}
