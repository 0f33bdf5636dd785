/*
 * Extends the WPF DatePicker so typing is restricted by a MaskedTextProvider. OnPreviewTextInput
 * checks each keystroke against the mask at the caret, saves the prior text and stores the
 * verdict. The TextChanged handler then reverts text the mask rejects and inserts '.' separators
 * as the caret reaches literal positions. OnKeyUp validates a complete or emptied entry and sends
 * a synthetic Return to commit it, while the focus handlers press Insert so typing overwrites
 * characters.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleria.NetExam.Controls.Component
{
    public class DatePickerMask : DatePicker
    {
        private const bool PREVIOUS_INSERT_STATE = false;
        /// <summary>
        /// Earliest date OnKeyUp accepts; a full-length entry before 1 January 1900 is cleared.
        /// </summary>
        private static readonly DateTime _startDate = new DateTime(1900, 1, 1);

        public DatePickerMask()
        {
            // The inner text box exists only once the template is in place, so the watermark is
            // filled in on Loaded.
            Loaded += DatePickerMask_Loaded;
        }

        /// <summary>
        /// Set after the first focus has pressed Insert; nothing shown clears it, so that press
        /// happens only on the first focus.
        /// </summary>
        private bool _insertIsOn;
        /// <summary>
        /// Verdict of the latest OnPreviewTextInput check, read by the TextChanged handler to
        /// decide whether to validate or mark the change handled.
        /// </summary>
        private bool _newTextIsOk;
        private MaskedTextProvider _mprovider;
        public string Mask
        {
            get
            {
                if (_mprovider != null)
                    return _mprovider.Mask;
                else
                    return "";
            }

            // Each assignment builds a fresh provider, so any text the old one held is dropped;
            // every input handler calls into this provider.
            set
            {
                _mprovider = new MaskedTextProvider(value);
            }
        }

        private bool _ignoreSpace = true;
        private bool _stayInFocusUntilValid = true;

        /// <summary>
        /// When true, losing keyboard focus reloads the provider from the current Text; it does not
        /// itself hold focus.
        /// </summary>
        public bool StayInFocusUntilValid
        {
            get
            {
                return _stayInFocusUntilValid;
            }

            set
            {
                _stayInFocusUntilValid = value;
            }
        }

        /// <summary>
        /// Text as it was before the latest keystroke, captured in OnPreviewTextInput and restored
        /// when the new text fails the mask.
        /// </summary>
        private string _previousText = "";

        public bool NewTextIsOk
        {
            get
            {
                return _newTextIsOk;
            }

            set
            {
                _newTextIsOk = value;
            }
        }

        public bool EndDateIsToday { get; set; }

        public bool IgnoreSpace
        {
            get
            {
                return _ignoreSpace;
            }

            set
            {
                _ignoreSpace = value;
            }
        }

        public string WatermarkText { get; set; }

        /// <summary> Watermark text handler </summary>
        void DatePickerMask_Loaded(object sender, RoutedEventArgs e)
        {
            var textBox = GetChildOfType<DatePickerTextBox>(this);
            if (textBox == null)
                return;

            // PART_Watermark is the named part inside the DatePickerTextBox template; if it is
            // absent the watermark is left unchanged.
            var watermark = textBox.Template.FindName("PART_Watermark", textBox) as ContentControl;
            if (watermark == null)
                return;

            watermark.Content = WatermarkText;
        }

        #region TMP
        /// <summary>
        /// Depth-first: each child is tested, then its whole subtree, before the next sibling, and
        /// the first match in that order wins; depObj itself is never tested, and null is returned
        /// for a null root or no match.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
        #endregion
        /// <summary> Get datepicker textbox </summary>
        public DatePickerTextBox GetDatePickerTextBox()
        {
            return GetChildOfType<DatePickerTextBox>(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // bind events
            this.DateValidationError += DatePickerMask_DateValidationError;
            // Runs after base.OnApplyTemplate so the text box is already in the visual tree when
            // it is searched for.
            this.GetDatePickerTextBox().TextChanged += DatePickerMask_TextChanged;
        }

        private void DatePickerMask_DateValidationError(object sender, DatePickerDateValidationErrorEventArgs e)
        {
            // Raised when the typed text cannot be turned into a date; clearing Text drops the bad
            // entry.
            this.Text = null;
        }

        private void DatePickerMask_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatePickerTextBox datePickerTextBox = GetDatePickerTextBox();

            if (NewTextIsOk)
            {
                if (!this._mprovider.VerifyString(this.Text))
                    this.Text = this._previousText;

                // Walks the caret past literal mask positions, adding '.' where none is present.
                // With mask 00.00.0000 and text 12, caret 2 is a literal at the end, so the text
                // becomes 12. and the caret moves to 3, an edit position, ending the loop.
                while ((!this._mprovider.IsEditPosition(datePickerTextBox.CaretIndex)) && (this._mprovider.Length > datePickerTextBox.CaretIndex))
                {
                    // Saved before Text is rewritten, because assigning Text moves the caret.
                    int nextCaretIndex = datePickerTextBox.CaretIndex;

                    // We don't want "." to advance our caret index twice or move to the end of the string
                    if (!_mprovider.IsEditPosition(datePickerTextBox.CaretIndex))
                    {
                        if (datePickerTextBox.Text.Length == datePickerTextBox.CaretIndex || datePickerTextBox.Text[datePickerTextBox.CaretIndex] != '.')
                        {
                            datePickerTextBox.Text = datePickerTextBox.Text.Insert(datePickerTextBox.CaretIndex, ".");
                        }
                    }

                    datePickerTextBox.CaretIndex = nextCaretIndex + 1;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            DatePickerTextBox datePickerTextBox = GetDatePickerTextBox();
            this._previousText = Text;

            MaskedTextResultHint resultHint;

            // A single typed character is checked at the caret; longer input is checked as a
            // whole, and the caret moves to the position VerifyString reports.
            if (e.Text.Length == 1)
            {
                _newTextIsOk = _mprovider.VerifyChar(e.Text[0], datePickerTextBox.CaretIndex, out resultHint);

            }
            else
            {
                int testPosition;
                _newTextIsOk = _mprovider.VerifyString(e.Text, out testPosition, out resultHint);
                datePickerTextBox.CaretIndex = testPosition;
            }

            // If we don't handle this, then you cannot just overwrite a character by typing it in.
            e.Handled = !_newTextIsOk;

            base.OnPreviewTextInput(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Acts only on a full or empty box. With mask 00.00.0000, ten characters trigger
            // parsing in the current culture; a failed parse, a date before 1900 or one after
            // DisplayDateEnd clears the text. A null DisplayDateEnd makes that comparison false,
            // so there is no upper limit.
            if (Text.Length == Mask.Length || Text.Length == 0)
            {
                if (Text.Length == Mask.Length)
                {
                    DateTime date;
                    if (!DateTime.TryParse(Text, out date) || date < _startDate || date > DisplayDateEnd)
                    {
                        Text = string.Empty;
                    }
                }
                PressKey(Key.Return);
            }

            base.OnKeyUp(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // In general, we want the textbox to act like a TextBox wrt the insert/overwrite mode.
            // Toggling insert mode on entry by itself does not ensure that the first entered character 
            // can overwrite an existing one, so we need to send an Insert key press/release after that toggle.
            if (!_insertIsOn)
            {
                PressKey(Key.Insert);
                _insertIsOn = true;
            }
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (StayInFocusUntilValid)
            {
                // Rebuilds the provider's contents from the current Text so its state matches what
                // is shown.
                this._mprovider.Clear();
                this._mprovider.Add(this.Text);
            }

            base.OnPreviewLostKeyboardFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // Essentially, resend the previous state
            if (Keyboard.PrimaryDevice.IsKeyToggled(Key.Insert))
            {
                // One more Insert press flips the toggle back when the control loses focus.
                PressKey(Key.Insert);
            }
        }

        private void PressKey(Key key)
        {
            // Raises only a KeyDown, with timestamp 0, from the primary keyboard's active source;
            // InputManager routes it like real input, so the DatePicker's own key handling reacts.
            var keyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key)
            {
                RoutedEvent = KeyDownEvent
            };
            InputManager.Current.ProcessInput(keyEvent);
        }

        protected override void OnCalendarOpened(RoutedEventArgs e)
        {
            // With no date selected, the calendar opens on today's month.
            if (SelectedDate == null)
                DisplayDate = DateTime.Now.Date;

            base.OnCalendarOpened(e);
        }
    }
}
