/*
 * Edits one test question and its answer options, then writes them back for a Ticket. The
 * constructor first injects services through BuildUp, then loads the question's text, comment and
 * image into editable properties. It wraps the question's answers, sorted by OrdinalNumber, in
 * AnswerViewModel objects. Commands add, delete and renumber answers, copy content from another
 * question picked in a form, and show or clear the image. Save checks the input, deletes old
 * answers, puts the edited values and answer entities back on the question, attaches it to the
 * Ticket, upserts both and saves the user database. It then hides the editor and runs the
 * post-save callback.
 */
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Data;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;

using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.MVVM;
using Dorleria.Toolkit.WPF;
using  Dorleria.Toolkit.WPF.Localization;

using Microsoft.Practices.Unity;

using NetExam.Forms;

using NetExamClient.NetExamSrvClient;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;


using static NetExam.DB.AnswersEx;
using App = NetExam.App;


namespace NetExam.Controls.Crane.LessonItemsEditing.ViewModels
{
    /// <summary>
    /// Wraps one Answer entity. Setters write straight through to that entity and raise a change
    /// notice only when the value really changes, so the entity is always as up to date as the
    /// screen.
    /// </summary>
    internal class AnswerViewModel : ViewModelBase
    {
        private readonly Answer _answer;

        public AnswerViewModel( Answer answer )
        {
            _answer = answer;
        }

        public Guid Id
        {
            get => _answer.Id;
        }

        public Guid QuestionId
        {
            get => _answer.QuestionId;

        }

        public int OrdinalNumber
        {
            get => _answer.OrdinalNumber;
            set
            {
                if( value != OrdinalNumber )
                {
                    _answer.OrdinalNumber = value;
                    OnPropertyChanged( () => OrdinalNumber );
                }
            }
        }

        public string Text
        {
            get => _answer.Text;
            set
            {
                if( value != Text )
                {
                    _answer.Text = value;
                    OnPropertyChanged( () => Text );
                }
            }
        }

        public bool IsCorrect
        {
            get => _answer.IsCorrect;
            set
            {
                if( value != IsCorrect )
                {
                    _answer.IsCorrect = value;
                    OnPropertyChanged( () => IsCorrect);
                }
            }
        }

        /// <summary>
        /// Returns the wrapped entity itself, which is how Save adds view models directly to the
        /// question's Answers. The null-conditional makes a null view model convert to null.
        /// </summary>
        public static implicit operator Answer( AnswerViewModel viewModel ) => viewModel?.With( x => x._answer );
    }

    internal class QuestionEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Called through InvokeSafe only at the end of a save that passed every check.
        /// </summary>
        private readonly Action           _postSaveAction;
        private readonly Question         _question;
        /// <summary>
        /// Receives the question on save when the question is not yet linked to any Ticket.
        /// </summary>
        private readonly Ticket           _ticket;
        private          ImageData        _imageData;
        private          string           _text;
        private ObservableCollection< AnswerViewModel > _answers;
        private          string                         _comment;
        private BitmapImage                             _image;
        private          Visibility                     _imgLibVisibility;
        private          Visibility                     _visibility;

        [Dependency] public IImagesService ImageService { get; set; }

        [Dependency] public IUnitOfWork UnitOfWork { get; set; }

        /// <summary>
        /// Fallbacks only; the constructor replaces both with localized values before any command
        /// can use them.
        /// </summary>
        private readonly String _answerDefaultText  = "Новый вариант ответа";
        private readonly String _questionDefaultText = "Вопрос:";

        public QuestionEditorViewModel( Question question, Ticket ticket, Action postSaveAction )
        {
            // Fills the [Dependency] properties. This must run first because ImageService is used
            // on the next line and would still be unset otherwise.
            this.BuildUp();

            // Looked up even when ImageId is null; the result is used below only if the question's
            // Image is set.
            Image image = ImageService.GetUserImageOrDefault( question.ImageId );
            _questionDefaultText = LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.Question", "Вопрос:" );
            _answerDefaultText   = LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.NewAnswerOption", "Новый вариант ответа"   );
            _question            = question;
            _ticket              = ticket;
            _postSaveAction      = postSaveAction;
            // These go through the property setters, so a stored text or comment longer than its
            // cap is already cut when loaded.
            Text                 = _question.Text;
            Comment              = _question.Comments;
            // ImageData is set only when the question has an ImageId. Save writes its Id back as
            // ImageId, and ImgLibVisibility checks it.
            ImageData =  _question.ImageId.HasValue
                             ? new UserImageData( _question.ImageId.Value )
                             : null;

            // The bitmap is built from the service image loaded above, but only when the
            // question's own Image reference is not null.
            if( _question.Image != null ) Image = new Converters.ImageConverter().Convert( image.BigImage, null, null, null ) as BitmapImage;

            // Each answer passes through GetCopyNoBelonged before wrapping. The question's
            // original Answers stay in place until Save deletes them and replaces them.
            Answer = new ObservableCollection< AnswerViewModel >( _question.Answers
                                                                           .OrderBy( a => a.OrdinalNumber )
                                                                           .Select( a => new AnswerViewModel( a.GetCopyNoBelonged() ) ) );

            ImgLibVisibility = Visibility.Collapsed;

            // Cancel only hides the editor. The question's text, comment and image are written
            // only by Save.
            CancelCommand = new LambdaCommand( _ => { Visibility = Visibility.Collapsed; } );

            SaveCommand = new LambdaCommand( _ => { OnSaveCommandExecuted(); } );

            // Only shows the image library; the chosen image has to reach ImageData and Image from
            // elsewhere.
            SelectNewImageCommand = new LambdaCommand( _ =>
            {
                ImgLibVisibility = Visibility.Visible;
            } );

            // With ImageData cleared, the next save stores a null ImageId.
            RemoveImageCommand = new LambdaCommand( _ =>
            {
                Image     = null;
                ImageData = null;
            } );

            CopyTicketCommand = new LambdaCommand( _ => { OnCopyTicketExecuted(); } );

            AddNewAnswerCommand = new LambdaCommand( _ => { OnAddNewAnswerExecuted(); } );

            // The command parameter is passed through unchanged and must be an AnswerViewModel to
            // have any effect.
            DeleteAnswerCommand = new LambdaCommand( OnDeleteAnswerExecuted );
        }

        [Dependency] public ITicketService TicketService { get; set; }

        [Dependency] public IQuestionService QuestionService { get; set; }

        [Dependency] public IAnswerService AnswerService { get; set; }

        public Visibility ImgLibVisibility
        {
            get => _imgLibVisibility;
            set
            {
                // Collapsing the library re-announces Image so a bound view refreshes after an
                // image has been picked.
                _imgLibVisibility = value;

                if( value == Visibility.Collapsed && Image != null )
                {
                    // Trace: if ImageData is null, ImageData?.Id is null, and null != Guid.Empty
                    // is true, so Image is re-announced in that case as well. It is skipped only
                    // when the Id equals Guid.Empty.
                    bool? isPredefInUserDB = ImageData?.Id != Guid.Empty;

                    if( isPredefInUserDB.HasValue && isPredefInUserDB.Value )
                        OnPropertyChanged( () => Image );
                }

                OnPropertyChanged( () => ImgLibVisibility );
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged( () => Visibility );
            }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                // A value longer than 4000 characters keeps its first 3999; for example, 4001
                // characters become 3999, while exactly 4000 is kept whole. Null stays null.
                _comment = value == null
                               ? null
                               : value.Length > 4000
                                   ? value.Substring( 0, 3999 )
                                   : value;

                OnPropertyChanged( () => Comment );
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // A value longer than 1024 characters keeps its first 1023; exactly 1024 is kept
                // whole. Null stays null.
                _text = value == null
                            ? null
                            : value.Length > 1024
                                ? value.Substring( 0, 1023 )
                                : value;

                OnPropertyChanged( () => Text );
            }
        }


        public ImageData ImageData
        {
            get => _imageData;
            set
            {
                _imageData = value;
                OnPropertyChanged( () => ImageData );
            }
        }

        public BitmapImage Image
        {
            get => _image;
            set
            {
                _image = value;
                OnPropertyChanged( () => Image );
            }
        }

        /// <summary>
        /// The editable answer list that Save validates and writes back. It is replaced only here
        /// in the constructor, or by the copy command when it is null.
        /// </summary>
        public ObservableCollection< AnswerViewModel > Answer
        {
            get => _answers;
            set
            {
                _answers = value;
                OnPropertyChanged( () => Answer );
            }
        }

        public LambdaCommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged( () => CancelCommand );
            }
        }

        public LambdaCommand SaveCommand
        {
            get => _saveCommand;
            set
            {
                _saveCommand = value;
                OnPropertyChanged( () => SaveCommand );
            }
        }

        public LambdaCommand SelectNewImageCommand
        {
            get => _selectNewImageCommand;
            set
            {
                _selectNewImageCommand = value;
                OnPropertyChanged( () => SelectNewImageCommand );
            }
        }

        public LambdaCommand RemoveImageCommand
        {
            get => _removeImageCommand;
            set
            {
                _removeImageCommand = value;
                OnPropertyChanged( () => RemoveImageCommand );
            }
        }

        public LambdaCommand CopyTicketCommand
        {
            get => _copyTicketCommand;
            set
            {
                _copyTicketCommand = value;
                OnPropertyChanged( () => CopyTicketCommand );
            }
        }

        public LambdaCommand AddNewAnswerCommand
        {
            get => _addNewAnswerCommand;
            set
            {
                _addNewAnswerCommand = value;
                OnPropertyChanged( () => AddNewAnswerCommand );
            }
        }

        public LambdaCommand DeleteAnswerCommand
        {
            get => _deleteAnswerCommand;
            set
            {
                _deleteAnswerCommand = value;
                OnPropertyChanged( () => DeleteAnswerCommand );
            }
        }

        private void OnSaveCommandExecuted()
        {
            // The text counts as missing when it is null, blank, or only the default question
            // prompt after trimming. Every check below shows a message and returns before anything
            // is changed.
            if( Text == null || string.IsNullOrEmpty( Text.Trim() ) || Text.Trim() == _questionDefaultText.Trim() )
            {
                MsgWindow.Show( App.Current.MainWindow
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.AddQsnTextFirst", "Введите текст вопроса.")
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.Saving", "Сохранение") );

                return;
            }

            // At least two answer options are required.
            if( Answer.Count() < 2 )
            {
                MsgWindow.Show( App.Current.MainWindow
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.LessThan2Answ", "Допустимое количество вариантов ответа - не менее двух.")
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.Saving", "Сохранение") );

                return;
            }

            // At least one option must be marked correct.
            if( !Answer.Any( a => a.IsCorrect ) )
            {
                MsgWindow.Show( App.Current.MainWindow
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.LessThan1RightAnsw", "Допустимое количество правильных вариантов ответа - не менее одного.")
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.Saving", "Сохранение"));

                return;
            }

            // Whitespace-only answer text fails the same way as empty text.
            if( Answer.Any( a => string.IsNullOrWhiteSpace( a.Text ) ) )
            {
                MsgWindow.Show( App.Current.MainWindow
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.NoTextForAnswer", "Все ответы должны содержать текст.")
                              , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.Saving", "Сохранение") );

                return;
            }

            // ToList takes a snapshot so the loop does not iterate the collection it works on. An
            // answer is deleted through AnswerService only if no Ticket using it is read-only.
            _question.Answers.ToList()
                     .ForEach( a =>
                      {
                          if( !TicketService.GetTicketsByAnswerId( a.Id ).Any( t => t.IsReadOnly ) )
                              AnswerService.Delete( a );
                      } );

            // Cleared whatever happened above, so answers kept for read-only Tickets are only
            // detached from this question.
            _question.Answers.Clear();

            if( _question != null )
            {
                // The comment is trimmed; a null comment stays null.
                _question.Comments = Comment != null ? Comment.Trim() : Comment;
                _question.Text     = Text.Trim();
                // A removed image therefore saves as a null ImageId.
                _question.ImageId  = ImageData?.Id;
                _question.Answers.Clear();


                // The implicit conversion adds the wrapped Answer entities themselves, including
                // their edited ordinals and flags.
                Answer.ToList().ForEach( a => { _question.Answers.Add( a ); } );
                // Runs before SaveChanges so the chosen image is stored in the user database
                // together with the question.
                ImageData?.EnsureInUserDb( ImageService );
            }

            // Adds the question to the Ticket only when the question has no Ticket of its own yet
            // and a Ticket was given.
            if( _question != null && _ticket != null && _question.Ticket == null )
                _ticket.Questions.Add( _question );
            TicketService.Upsert( _ticket );
            QuestionService.Upsert( _question );

            // The two upserts are followed by a single SaveChanges on the user database.
            UnitOfWork.UserDatabase.SaveChanges();

            // Reached only after every check has passed and the save has run.
            Visibility = Visibility.Collapsed;
            _postSaveAction.InvokeSafe();
        }

        private void OnCopyTicketExecuted()
        {
            // No value means nothing was picked, and the editor is left unchanged.
            var selection = TicketQuestionsForm.SelectQuestion();

            if( !selection.HasValue ) return;

            ( Question question, ContentCategories?, Guid? ticketId ) p             = selection.Value;
            ( Question question, ContentCategories?, Guid? ticketId ) quesAndTicket = p;

            Text     = quesAndTicket.question.Text;
            Comment  = quesAndTicket.question.Comments;
            // When the source question has an image, the category in Item2 must have a value,
            // because .Value is read. It is passed to CreateOrThrow with the source Ticket id.
            ImageData = quesAndTicket.question.ImageId is { } id
                            ? ImageData.CreateOrThrow( id, p.Item2.Value, p.Item3 )
                            : null;

            // The list is refilled in place. Each copied answer gets a new Id and this question's
            // Id, keeping the source's text, correctness and ordinal, so it shares no identity
            // with the source answers.
            if( Answer == null ) Answer = new();
            Answer.Clear();

            quesAndTicket.question.Answers.OrderBy( a => a.OrdinalNumber )
                         .ToList()
                         .ForEach( a =>
                          {
                              Answer.Add( new AnswerViewModel( new Answer
                              {
                                                                   Id = Guid.NewGuid(),
                                                                   OrdinalNumber = a.OrdinalNumber,
                                                                   QuestionId = _question.Id,
                                                                   Text = a.Text,
                                                                   IsCorrect = a.IsCorrect
                                                               } ) );
                          } );

            // The loaded image is stored on the source question's Image, and the bitmap is built
            // from it; without an image, both end up null.
            quesAndTicket.question.Image = ImageData?.LoadImage(ImageService);
            Image = quesAndTicket.question.Image != null
                ? new Converters.ImageConverter().Convert( quesAndTicket.question.Image.BigImage, null, null, null ) as BitmapImage
                : null;

            // Raised by hand because the list was changed in place and the property itself was not
            // reassigned.
            OnPropertyChanged( () => Answer );

            OnPropertyChanged( () => ImageData );
            OnPropertyChanged( () => Image );
        }

        private void OnDeleteAnswerExecuted( object a )
        {
            if( a is AnswerViewModel item )
            {
                // After removal, the remaining answers are renumbered from 0 in list order; for
                // example, ordinals 0, 1, 2 with the middle one deleted become 0, 1.
                int ind = 0;
                Answer.Remove( item );
                Answer.ToList().ForEach( an => { an.OrdinalNumber = ind++; } );
                OnPropertyChanged( () => Answer );
            }
        }

        private void OnAddNewAnswerExecuted()
        {
            if( _question != null )
            {
                // Caps the list at nine; the tenth add is refused with a message.
                if( Answer.Count() == 9 )
                {
                    MsgWindow.Show( App.Current.MainWindow
                                  , LocalizationService.Instance.GetValueOrDefault( "QuestionEditorControl.MoreThan9Answ", "Количество вариантов ответа не может быть более девяти.")
                                  , "");

                    return;
                }

                // The next ordinal is one above the current maximum, or 0 for an empty list; for
                // example, ordinals 0 and 2 give 3.
                int ordinal = Answer.Count == 0 ? 0 : Answer.Max( a => a.OrdinalNumber ) + 1;
                // The default text is not blank, so an answer left unedited still passes the save
                // checks.
                Answer newAnswer = new Answer
                                   {
                                       Id = Guid.NewGuid(),
                                       OrdinalNumber = ordinal,
                                       Text          = _answerDefaultText,
                                       QuestionId    = _question.Id
                                   };

                Answer.Add( new AnswerViewModel(newAnswer) );
                OnPropertyChanged( () => Answer );
            }
        }

        #region [.construction.]

        /// <summary>
        /// Backing fields for the command properties. The constructor assigns each one once through
        /// its property.
        /// </summary>
        private LambdaCommand _addNewAnswerCommand;
        private LambdaCommand _cancelCommand;
        private LambdaCommand _copyTicketCommand;

        private LambdaCommand _deleteAnswerCommand;
        private LambdaCommand _removeImageCommand;
        private LambdaCommand _saveCommand;

        private LambdaCommand _selectNewImageCommand;

        #endregion
    }
}
