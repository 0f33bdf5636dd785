/*
 * Wraps a Question entity as a lesson sub-item view model. Each property reads and writes straight
 * through to the wrapped entity. A setter raises property-changed only when the new value differs
 * from the current one. Title maps to the question's Comments and ParentId maps to its TicketId.
 */
using System;
using System.Data.Entity;
using System.Dynamic;
using System.Linq.Expressions;
using Common.NetExam;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.MVVM;

namespace NetExam.DB
{
	class QuestionLessonItem : ViewModelBase, ILessonSubItem
	{
		/// <summary>
		/// The constructor stores the caller's instance without copying it, so setters change that
		/// entity and GetRealQuestion returns the same object.
		/// </summary>
		readonly Question _question;

		public QuestionLessonItem(Question question)
		{
			_question = question;
		}

		public Guid? ParentId
		{
			get { return _question.TicketId; }
			set
			{
				if (ParentId != value)
				{
					_question.TicketId = value;
					OnPropertyChanged(() => ParentId);
				}
			}
		}

		public string Title
		{
			get { return _question.Comments; }
			set
			{
				if (Title != value)
				{
					_question.Comments = value;
					OnPropertyChanged(() => Title);
				}
			}
		}

		/// <summary>
		/// Parent is a plain auto-property: it raises no change notification and is not kept in
		/// step with ParentId.
		/// </summary>
		public ILessonItem Parent { get; set; }

		/// <summary>
		/// For callers that changed the Question directly, this raises the change under the name
		/// that GetName takes from the expression.
		/// </summary>
		public void InvalidateProperty(Expression<Func<Question, object>> func)
		{
			string propertyName = func.GetName();
			OnPropertyChanged(propertyName);
		}

		internal Question GetRealQuestion()
		{
			return _question;
		}

		public Guid Id
		{
			get { return _question.Id; }
			set
			{
				if (Id != value)
				{
					_question.Id = value;
					OnPropertyChanged(() => Id);
				}
			}
		}
		public string Text
		{
			get { return _question.Text; }
			set
			{
				if (Text != value)
				{
					_question.Text = value;
					OnPropertyChanged(() => Text);
				}
			}
		}
		public int? OriginalNum
		{
			get { return _question.OriginalNum; }
			set
			{
				if (OriginalNum != value)
				{
					_question.OriginalNum = value;
					OnPropertyChanged(() => OriginalNum);
				}
			}
		}
		public bool IsArchive
		{
			get { return _question.IsArchive; }
			set
			{
				if (IsArchive != value)
				{
					_question.IsArchive = value;
					OnPropertyChanged(() => IsArchive);
				}
			}
		}
	}
}
