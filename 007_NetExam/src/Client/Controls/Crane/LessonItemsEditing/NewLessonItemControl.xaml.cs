/*
 * A WPF control edits or creates one lesson item: a test ("ticket") or a theory chapter, chosen by
 * LessonItemKind. Changing the kind sets the captions and, for tests, fills the category and
 * test-type lists. Expanding the expander loads the bound item, or prepares an empty form when
 * DataContext is null. Expanding also checks whether the item may be edited. Save checks the
 * input, writes the item through the ticket and instructor services or TheoryDB, then raises
 * ItemChanged and publishes an aggregator event. Whether BtnDel is visible decides the mode:
 * hidden for an add-new form, visible for an existing item.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.NetExam;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Patterns.EventAggregator;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using Microsoft.Practices.Unity;
using NetExamClient.NetExamSrvClient;
using NetExam.DB;
using NetExam.Events;
using NetExam.Theory;
using NetExam.Theory.Entities;
using SharedNetExam;
using UIFunc;

namespace NetExam.Controls.Crane.LessonItemsEditing
{
	public partial class NewLessonItemControl
	{
		public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName", typeof(string), typeof(NewLessonItemControl),
			new UIPropertyMetadata((s, ea) =>
			{
				// ignored
			}));

		[Dependency]
		public ITicketService TicketService { get; set; }

		[Dependency]
		public IEventAggregator EventAggregator { get; set; }

		[Dependency]
		public IOfficialTicketsService OfficialTicketsService { get; set; }

		[Dependency]
		public IInstructorService InstructorService { get; set; }

		public string ItemName
		{
			get => (string)GetValue(ItemNameProperty);

			set
			{
				// Setting the property through this wrapper applies the length limits. WPF
				// bindings and direct SetValue calls skip the wrapper, so they store the value
				// unchanged.
				if (value != null)
				{
					// Stays empty when the kind is not one of the three cases below.
					var val = string.Empty;

					switch (LessonItemKind)
					{
						case LessonKind.Exam:
							val = value;
							break;

						case LessonKind.Ticket:
							// Example: a 2000-character ticket name is stored as its first 1023
							// characters. A name of exactly 1024 characters is kept whole.
							val = value.Length > 1024 ? value.Substring(0, 1023) : value;
							break;

						case LessonKind.Theory:
							val = value.Length > 500 ? value.Substring(0, 499) : value;
							break;
					}

					SetValue(ItemNameProperty, val);
				}
				else
				{
					base.SetValue(ItemNameProperty, null);
				}
			}
		}

		public event EventHandler<LessonItemChangedEventArgs> ItemChanged;

		public event EventHandler LessonItemDeleted;

		public static readonly DependencyProperty LessonItemWatermarkProperty = DependencyProperty.Register("LessonItemWatermark", typeof(string), typeof(NewLessonItemControl),
			new UIPropertyMetadata((s, ea) =>
			{
				// ignored
			}));

		public string LessonItemWatermark
		{
			get => (string)GetValue(LessonItemWatermarkProperty);

			set => SetValue(LessonItemWatermarkProperty, value);
		}

		public Visibility BtnDelVisibility
		{
			get => BtnDel.Visibility;
			set => BtnDel.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Setting the kind refreshes the captions. For tests it also loads the categories and the
		/// test types of the first category.
		/// </summary>
		public static readonly DependencyProperty LessonItemKindProperty =
			DependencyProperty.Register("LessonItemKind", typeof(LessonKind), typeof(NewLessonItemControl),
				new PropertyMetadata((s, ea) =>
				{
					var control = s as NewLessonItemControl;

					if (control != null)
					{
						control.SetResources();

						if (control.LessonItemKind == LessonKind.Ticket)
						{
							var list = control.OfficialTicketsService.GetCategoryList().ToList();
							control.CategoryList.ItemsSource = list;

							// A single category is selected at once. Otherwise the user has to
							// pick one.
							if (list.Count == 1)
							{
								control.CategoryList.SelectedIndex = 0;
							}
							else
							{
								control.CategoryList.SelectedItem = null;
							}

							if (list.Any())
							{
								// Fills TestTypeList even when no category is selected, so the
								// form is never left without test types while categories exist.
								control.LoadTestTypes(list.First().Id);
							}
						}
					}
				}));

		public LessonKind LessonItemKind
		{
			get => (LessonKind)GetValue(LessonItemKindProperty);
			set => SetValue(LessonItemKindProperty, value);
		}

		public static readonly DependencyProperty IsCopyTicketBtnEnabledProperty =
			DependencyProperty.Register("IsCopyTicketBtnEnabled", typeof(bool), typeof(NewLessonItemControl));

		public bool IsCopyTicketBtnEnabled
		{
			get => (bool)GetValue(IsCopyTicketBtnEnabledProperty);
			set => SetValue(IsCopyTicketBtnEnabledProperty, value);
		}

		public NewLessonItemControl()
		{
			// The injected services are filled in before the XAML is built, so handlers that run
			// while the components load can already use them.
			this.BuildUp();
			InitializeComponent();

			if (!this.IsInDesignMode())
			{
				SetResources();
			}
		}

		/// <summary>
		/// Chosen for a new test when the expander opens. It is set only through
		/// SetDefaultCategory.
		/// </summary>
		private TicketCategory _defaultCategory;

		private void CategoryList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clearing the selection passes Guid.Empty, which reloads the test types for no
			// category.
			var categoryId = CategoryList.SelectedItem is TicketCategory category ? category.Id : Guid.Empty;
			LoadTestTypes(categoryId);
		}

		private void LoadTestTypes(Guid categoryId)
		{
			var list = OfficialTicketsService.GetTestTypesByTicketCategoryId(categoryId).ToList();
			TestTypeList.ItemsSource = list;
			// A single test type is selected automatically. With two or more, the user has to
			// choose.
			TestTypeList.SelectedItem = list.Count == 1 ? list[0] : null;
		}

		public static readonly DependencyProperty NewItemCaptionProperty = DependencyProperty.Register("NewItemCaption", typeof(string), typeof(NewLessonItemControl));

		public string NewItemCaption
		{
			get => (string)GetValue(NewItemCaptionProperty);

			set => SetValue(NewItemCaptionProperty, value);
		}

		private void SetResources()
		{
			if (LessonItemKind == LessonKind.Ticket)
			{
				TxLessonItemName.Text = LocalizationService.Instance.GetValueOrDefault("NewLessonItemControl.TicketName", "Название теста:");
				LessonItemWatermark = LocalizationService.Instance.GetValueOrDefault("TicketEditing.EnterTicketNameWithoutDot", "Введите название теста");
				NewItemCaption = LocalizationService.Instance.GetValueOrDefault("NewLessonItemControl.AddTicket", "Добавить тест");
				// Enabled for both tests and theory chapters. For other kinds the flag keeps its
				// last value.
				IsCopyTicketBtnEnabled = true;
			}
			else if (LessonItemKind == LessonKind.Theory)
			{
				TxLessonItemName.Text = LocalizationService.Instance.GetValueOrDefault("NewLessonItemControl.ChapterName", "Название раздела:");
				LessonItemWatermark = LocalizationService.Instance.GetValueOrDefault("TicketEditing.EnterTheoryNameWithoutDot", "Введите название раздела");
				NewItemCaption = LocalizationService.Instance.GetValueOrDefault("NewLessonItemControl.AddTheory", "Добавить новый раздел");
				IsCopyTicketBtnEnabled = true;
			}
		}

		private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
		{
			// In add mode, collapsing throws away the typed name so the next expansion starts
			// blank.
			if (!BtnDel.IsVisible)
			{
				ItemName = string.Empty;
			}
		}

		private void expanderMain_Expanded(object sender, RoutedEventArgs e)
		{
			if (LessonItemKind == LessonKind.Ticket)
			{
				if (DataContext == null)
				{
					// Runs only with more than one category. With one category it is already
					// selected by the LessonItemKind callback.
					if (CategoryList.Items.Count > 1)
					{
						CategoryList.SelectedValue = _defaultCategory.Return(x => x.Id, default(Guid));
						// If the default category is not in the list, nothing is selected and the
						// test types of the first category are loaded instead.
						var categoryId = CategoryList.SelectedItem is TicketCategory selectedCategory
							? selectedCategory.Id
							: ((TicketCategory)CategoryList.Items[0]).Id;
						LoadTestTypes(categoryId);
					}
				}
				else
				{
					var lessonItem = DataContext as ILessonItem;
					ItemName = lessonItem.Name;

					if (lessonItem is Ticket ticket)
					{
						// Looks up the ticket's category in the instructor's active tickets (Item1
						// is the ticket id, Item2 the category id). First throws if the ticket is
						// not among them.
						var categoryId = InstructorService.GetActiveUserTicketsByInstructor(App.Current.CurrentUser.Id)
							.First(t => t.Item1 == ticket.Id).Item2;

						CategoryList.SelectedValue = categoryId;

						if (CategoryList.SelectedIndex == -1 && CategoryList.Items.Count > 0)
						{
							// A generic category that is not offered in the Theory or Trainer
							// editions is shown as category C. If C is missing as well, the first
							// category is used. Any other unknown category also falls back to the
							// first.
							if (categoryId == TicketCategories.NetCompGeneric &&
								(CommonConfiguration.ProductEdition == ProductEdition.Theory ||
								 CommonConfiguration.ProductEdition == ProductEdition.Trainer))
							{
								CategoryList.SelectedValue = TicketCategories.NetComp.C;

								if (CategoryList.SelectedValue == null)
								{
									CategoryList.SelectedIndex = 0;
								}
							}
							else
							{
								CategoryList.SelectedIndex = 0;
							}
						}

						TestTypeList.SelectedValue =
							OfficialTicketsService.GetTestTypeList().First(tt => tt.Id == ticket.TestTypeId).Id;
					}
				}

				// An item that may not be edited closes the expander again right away. The message
				// is shown after the fields have been filled.
				if (DataContext is ILessonItem lit && (!LessonControl.CanEditOrDeleteTestOrTheory(lit.Id)))
				{
					MsgWindow.Show(MessageText.TicketNoDelete);

					e.Handled = true;
					ExpanderMain.IsExpanded = false;
				}
			}

			if (LessonItemKind == LessonKind.Theory)
			{
				if (DataContext != null)
				{
					var theory = DataContext as ILessonItem;

					if (theory == null)
					{
						return;
					}

					// Here the check comes before the name is copied, so a locked chapter never
					// fills the text box.
					if (!LessonControl.CanEditOrDeleteTestOrTheory(theory.Id))
					{
						MsgWindow.Show(MessageText.TheoryChapterNoDelete);

						e.Handled = true;
						ExpanderMain.IsExpanded = false;

						return;
					}

					ItemName = theory.Name;
				}
			}
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			ExpanderMain.IsExpanded = false;
		}

		private void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			// Pushes pending edits from the form into the bound properties, so ItemName and the
			// selections are up to date for the checks below.
			BindingGroups.CommitEdit();

			// Only a fully empty box is caught here. A name of spaces gets through and is rejected
			// later by the Trim checks in SaveTheory and SaveTicket.
			if (TbLessonItemName.Text == string.Empty)
			{
				if (LessonItemKind == LessonKind.Ticket)
				{
					MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("TicketEditing.EnterTicketName", "Введите название теста"));
					return;
				}
				else if (LessonItemKind == LessonKind.Theory)
				{
					MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("TicketEditing.EnterTheoryName", "Введите название раздела теории"));
					return;
				}
			}

			if (LessonItemKind == LessonKind.Ticket)
			{
				if (CategoryList.SelectedIndex == -1)
				{
					MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("TicketEditing.SelectCategory", "Выберите категорию."));
					return;
				}

				if (TestTypeList.SelectedIndex == -1)
				{
					MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("TicketEditing.SelectTestType", "Выберите тип тестирования."));
					return;
				}

				SaveTicket();
			}
			else if (LessonItemKind == LessonKind.Theory)
			{
				SaveTheory();
			}
		}

		private void SaveTheory()
		{
			// An existing chapter only clashes with another chapter of the same instructor. Its
			// own Id is left out, so saving without renaming is allowed.
			if (DataContext is TheoryChapter chp)
			{
				if (TheoryDB.Entities.TheoryChapters.Any(ch => ch.Name == ItemName.Trim() && ch.Id != chp.Id &&
															   ch.InstructorId == App.Current.CurrentUser.Id))
				{
					MsgWindow.Show(MessageText.TheoryChapterAlreadyExist);
					return;
				}
			}
			else
			{
				if (!BtnDel.IsVisible)
				{
					if (TheoryDB.Entities.TheoryChapters.Any(tc =>
						tc.Name == ItemName.Trim() && tc.InstructorId == App.Current.CurrentUser.Id))
					{
						MsgWindow.Show(MessageText.TheoryChapterAlreadyExist);
						return;
					}
				}

				// A new chapter gets its name only after the title checks below.
				chp = new TheoryChapter
				{
					Id = Guid.NewGuid(),
					Name = string.Empty,
					TheoryKind = 1,
					InstructorId = App.Current.CurrentUser.Id
				};
			}

			if (!BtnDel.IsVisible)
			{
				// This second add-mode check compares the untrimmed name. The check above used the
				// trimmed one.
				if (TheoryDB.Entities.TheoryChapters.Any(c => c.Name == ItemName && c.InstructorId == App.Current.CurrentUser.Id))
				{
					MsgWindow.Show(MessageText.TheoryChapterAlreadyExist);
					return;
				}
			}

			// Example: "  Basics " becomes "Basics". A name of only spaces becomes empty and is
			// rejected.
			var theoryTitle = ItemName?.Trim();

			if (string.IsNullOrEmpty(theoryTitle))
			{
				MsgWindow.Show(MessageText.TheoryInvalidTitle);
				return;
			}

			chp.Name = theoryTitle;

			// A chapter whose Id is not yet in the set is added. Clearing DataContext then returns
			// the control to the empty form.
			if (!TheoryDB.Entities.TheoryChapters.Any(c => c.Id == chp.Id))
			{
				TheoryDB.Entities.TheoryChapters.Add(chp);
				DataContext = null;
			}

			TheoryDB.Save();

			ExpanderMain.IsExpanded = false;
			ItemChanged?.Invoke(this, new LessonItemChangedEventArgs(chp));

			// In add mode the theory list is told to refresh and the name is cleared for the next
			// entry.
			if (BtnDel.Visibility != Visibility.Visible)
			{
				EventAggregator.GetEvent<TheoryChangedEvent>().Publish();
				ItemName = null;
			}
		}

		private void SaveTicket()
		{
			// BtnSave_Click already checks both selections. These throws catch calls that skip
			// those checks.
			if (CategoryList.SelectedIndex == -1)
			{
				throw new InvalidOperationException();
			}

			if (TestTypeList.SelectedIndex == -1)
			{
				throw new InvalidOperationException();
			}

			var ticket = DataContext as Ticket;
			// Holds the instructor's active tickets, resolved to full tickets. Name checks run
			// against this list.
			var lstTickets = TicketService.GetUserTicketsByIds(InstructorService
				.GetActiveUserTicketsByInstructor(App.Current.CurrentUser.Id).Select(it => it.Item1)).ToList();
			// Guid.Empty is passed for a new ticket. The result is replaced by a new
			// InstructorTicket in that branch.
			var instructorTicket = InstructorService.GetInstructorTicketByTicketId(ticket?.Id ?? Guid.Empty);

			if (ticket != null)
			{
				if (!LessonControl.CanEditOrDeleteTestOrTheory(ticket.Id))
				{
					MsgWindow.Show(MessageText.TicketNoDelete);
					return;
				}

				// Duplicate check for an existing ticket. It leaves out the ticket itself and
				// compares the untrimmed ItemName.
				if (lstTickets.Any(it => it.Name == ItemName && it.Id != ticket.Id))
				{
					MsgWindow.Show(MessageText.TicketAlreadyExist);
					return;
				}

				if (ItemName == null || string.IsNullOrEmpty(ItemName.Trim()))
				{
					MsgWindow.Show(MessageText.TestInvalidTitle);
					return;
				}
			}
			else
			{
				if (!BtnDel.IsVisible)
				{
					if (lstTickets.Any(it => it.Name == ItemName))
					{
						MsgWindow.Show(MessageText.TicketAlreadyExist);
						return;
					}
				}

				if (ItemName == null || string.IsNullOrEmpty(ItemName.Trim()))
				{
					MsgWindow.Show(MessageText.TestInvalidTitle);
					return;
				}

				// Checked again with the trimmed name, so " Test " clashes with an existing
				// "Test".
				if (lstTickets.Any(it => it.Name == ItemName.Trim()))
				{
					MsgWindow.Show(MessageText.TicketAlreadyExist);
					return;
				}

				ticket = new Ticket
				{
					Id = Guid.NewGuid(),
					Name = string.Empty,
					TestTypeId = Guid.Empty,
					IsReadOnly = false,
					TestKind = 1
				};

				// Links the new ticket to the current instructor. The category is filled in below
				// together with an existing link.
				instructorTicket = new InstructorTicket
				{
					Id = Guid.NewGuid(),
					InstructorId = App.Current.CurrentUser.Id,
					TicketId = ticket.Id
				};
			}

			ticket.Name = ItemName.Trim();
			// Both SelectedValue casts expect Guid values, which the selection checks in
			// BtnSave_Click make present.
			ticket.TestTypeId = (Guid)TestTypeList.SelectedValue;

			instructorTicket.TicketCategoryId = (Guid)CategoryList.SelectedValue;

			// The ticket is written before its instructor link, which refers to ticket.Id.
			TicketService.Upsert(ticket);
			InstructorService.UpsertInstructorTicket(instructorTicket);

			ExpanderMain.IsExpanded = false;
			ItemChanged.InvokeSafe(this, new LessonItemChangedEventArgs(ticket.ToLessonItem()));

			if (BtnDel.Visibility != Visibility.Visible)
			{
				EventAggregator.GetEvent<CustomTicketsChangedEvent>().Publish();
				ItemName = null;
			}
		}

		private void BtnDel_Click(object sender, RoutedEventArgs e)
		{
			if (LessonItemKind == LessonKind.Ticket)
			{
				if (DataContext is Ticket ticket)
				{
					if (!LessonControl.CanEditOrDeleteTestOrTheory(ticket.Id))
					{
						MsgWindow.Show(MessageText.TicketNoDelete);
					}
					else
					{
						// The instructor link is deleted first, then the ticket itself. The
						// tests-changed event below is published even when the user declines.
						if (MsgWindow.Show(MessageText.TicketDeleteQuestion, "", MsgWindowType.ConfirmationQuestion) == true)
						{
							InstructorService.DeleteInstructorTicket(InstructorService.GetInstructorTicketByTicketId(ticket.Id));
							TicketService.DeleteSafe(ticket);
						}
						EventAggregator.GetEvent<CustomTicketsChangedEvent>().Publish();
					}
				}
			}
			else if (LessonItemKind == LessonKind.Theory)
			{
				var chp = DataContext as TheoryChapter;
				
				if (chp != null)
				{
					if (!LessonControl.CanEditOrDeleteTestOrTheory(chp.Id))
					{
						MsgWindow.Show(MessageText.TheoryChapterNoDelete);
						return;
					}
					else
					{
						if (MsgWindow.Show(MessageText.TheoryChapterDeleteQuestion,
								"",
								MsgWindowType.ConfirmationQuestion) == true)
						{
							// Removes the chapter together with its articles, matched by
							// ChapterId, in one SaveChanges.
							TheoryDB.Entities.TheoryChapters.Remove(chp);

							foreach (var article in TheoryDB.Entities.TheoryArticles.Where(x => x.ChapterId == chp.Id))
							{
								TheoryDB.Entities.TheoryArticles.Remove(article);
							}
							TheoryDB.Entities.SaveChanges();
						}
					}
				}

				// Raised whenever permission was not refused, including when the user declines or
				// DataContext is not a chapter.
				LessonItemDeleted?.Invoke(this, EventArgs.Empty);

				EventAggregator.GetEvent<TheoryChangedEvent>().Publish();
			}
		}


		private void Title_Click(object sender, RoutedEventArgs e)
		{
			UIFunctions.SelectListBoxItem(sender as FrameworkElement);
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!this.IsInDesignMode())
			{
				var expander = App.Current.Resources["Expander"] as Style;
				var fakeExpander = App.Current.Resources["Expander_Fake"] as Style;

				// An existing item gets the real "Expander" style. The add-new form, with BtnDel
				// hidden, gets "Expander_Fake".
				if (BtnDel.Visibility == Visibility.Visible)
				{
					ExpanderMain.Style = expander;
				}
				else
				{
					ExpanderMain.Style = fakeExpander;
				}
			}
		}

		/// <summary>
		/// Stores the category that expanderMain_Expanded selects for a new test when more than one
		/// category is listed.
		/// </summary>
		internal void SetDefaultCategory(TicketCategory category)
		{
			_defaultCategory = category;
		}
	}
}
