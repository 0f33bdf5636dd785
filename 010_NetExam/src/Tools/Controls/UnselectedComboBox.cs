/*
 * Editable ComboBox that hooks its template's PART_EditableTextBox and, on every text change,
 * moves the caret off position 0 and scrolls the text horizontally toward the caret.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Component
{
    /// <summary>
    ///     Переопределение сброса выделения текста внутри ComboBox при
    /// вводе текста из клавиатуры
    /// </summary>
    internal class UnselectedComboBox : ComboBox
    {
        private int _caretPosition;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Get textbox object from ComboBox template
            var textBox = GetTemplateChild("PART_EditableTextBox");

            if (textBox != null)
                //Addjust event handler for TextChanged event
                ((TextBox) textBox).TextChanged += textBox_TextChanged;

            _caretPosition = 0;
        }

        //Intercept the TextChanged-event
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var senderTextBox = (TextBox) sender;

            // A caret at 0 is taken as a reset and moved one past the last remembered position;
            // with 2 remembered it goes to 3. Any other position is simply remembered.
            if (senderTextBox.CaretIndex == 0)
                senderTextBox.CaretIndex = _caretPosition + 1;
            else
                _caretPosition = senderTextBox.CaretIndex;

            //Scrolling the TextBox content in the ComboBox
            if (senderTextBox.CaretIndex >= 0)
            {
                // widthScale counts whole box widths to scroll. It adds one when the caret's right
                // edge reaches the visible width, then adds the first character's right edge
                // divided by the width less 3. The offset is widthScale times the width.
                var widthScale = 0;
                var rect = senderTextBox.GetRectFromCharacterIndex(senderTextBox.CaretIndex);

                if (rect.Right > 0)
                {
                    if (rect.Right >= senderTextBox.RenderSize.Width)
                        widthScale++;
                    widthScale += (int) System.Math.Abs(senderTextBox.GetRectFromCharacterIndex(0).Right /
                                                        (senderTextBox.RenderSize.Width - 3));
                }
                else
                {
                    widthScale += (int) System.Math.Abs((senderTextBox.GetRectFromCharacterIndex(0).Right - rect.Right) /
                                                        senderTextBox.RenderSize.Width);
                }

                senderTextBox.ScrollToHorizontalOffset(widthScale*senderTextBox.RenderSize.Width);

                e.Handled = false;
            }
        }
    }
}
