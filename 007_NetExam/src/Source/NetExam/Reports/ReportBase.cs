/*
 * Builds WPF grid report layouts and, for every cell placed, records its text, borders and brush
 * in a ReportTable that grows on demand. Subclasses override ExecuteReport to return the finished
 * panel, calling addStringToGrid or CreateTitleSplitter. Both first write a CellValue into the
 * shared dataTable, then place the visual through addContentToGrid. ReportTable adds rows when an
 * index is read, and CellValues adds columns when one is written. LastReportTable exposes whatever
 * was recorded last.
 */
using Dorleria.IA_Testing;
using Dorleria.Toolkit.WPF.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NetExam.Reports
{
    public class ReportBase
    {
        /// <summary>
        /// Shared by all the cell helpers; it starts with one empty row and is replaced through
        /// LastReportTable's protected setter.
        /// </summary>
        protected ReportTable dataTable = new ReportTable();

        public ReportBase()
        {
            // Each ContentControl takes this size when it is created, so changing CurrentFontSize
            // affects only cells added afterwards.
            CurrentFontSize = 14;
        }

        public double CurrentFontSize { get; set; }

        /// <summary>
        /// The base returns null; concrete reports supply the panel.
        /// </summary>
        public virtual Panel ExecuteReport()
        {
            return null;
        }

        /// <summary>
        /// The brush goes both to the label background and to the recorded cell. For example, row
        /// 3, col 2 on a fresh table grows it to 4 rows and gives row 3 three entries, with blank
        /// CellValue(false) placeholders at columns 0 and 1.
        /// </summary>
        protected Label addStringToGrid(Grid bodyGrid, int row, int col, string content, Thickness borders = default(Thickness), SolidColorBrush brush = null)
        {
            var label = new Label
            {
                Content = content,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };

            if(brush != null)
                label.Background = brush;

            dataTable[row][col] = new CellValue(false)
            {
                borders = borders,
                ColorBrush = brush,
                Value = content
            };

            // With five arguments, C# picks the first overload because it leaves no optional
            // parameter omitted, so the border is black.
            addContentToGrid(bodyGrid, row, col, label, borders);

            return label;
        }

        /// <summary>
        /// Wraps the content in a Border holding a centred ContentControl; the returned control
        /// lets callers restyle the cell.
        /// </summary>
        protected ContentControl addContentToGrid(Grid bodyGrid, int row, int col, object content, Thickness borders = default(Thickness))
        {
            var border = new Border();
            border.BorderBrush = Brushes.Black;
            border.BorderThickness = borders;
            border.Child = new ContentControl();
            var control = border.Child as ContentControl;
            control.FontSize = CurrentFontSize;
            control.Content = content;
            control.HorizontalContentAlignment = HorizontalAlignment.Center;
            control.VerticalContentAlignment = VerticalAlignment.Center;
            bodyGrid.Children.Add(border);
            Grid.SetRow(border, row);
            Grid.SetColumn(border, col);
            return control;
        }

        /// <summary>
        /// A null borderBrush falls back to black, which makes this overload match the first one
        /// unless a brush is given.
        /// </summary>
        protected ContentControl addContentToGrid(Grid bodyGrid, int row, int col, object content, Thickness borders = default(Thickness), SolidColorBrush borderBrush = null)
        {
            var border = new Border();
            if (borderBrush == null)
                borderBrush = Brushes.Black;
            border.BorderBrush = borderBrush;
            border.BorderThickness = borders;
            border.Child = new ContentControl();
            var control = border.Child as ContentControl;
            control.FontSize = CurrentFontSize;
            control.Content = content;
            control.HorizontalContentAlignment = HorizontalAlignment.Center;
            control.VerticalContentAlignment = VerticalAlignment.Center;
            bodyGrid.Children.Add(border);
            Grid.SetRow(border, row);
            Grid.SetColumn(border, col);
            return control;
        }

        /// <summary>
        /// Draws a diagonal header cell: TitleDown sits at the bottom left, TitleUp at the top
        /// right, and a line runs from the canvas's top-left corner to its bottom-right corner.
        /// </summary>
        protected ContentControl CreateTitleSplitter(Grid bodyGrid, int row, int col, string TitleDown, string TitleUp, Thickness borders = default(Thickness), SolidColorBrush brush = null)
        {
            var canvas = new Canvas();

            if(brush != null)
                canvas.Background = brush;

            var LabelDown = new Label { Content = TitleDown };
            canvas.Children.Add(LabelDown);
            Canvas.SetBottom(LabelDown, 2);

            var LabelUp = new Label { Content = TitleUp, HorizontalAlignment = HorizontalAlignment.Right, HorizontalContentAlignment = HorizontalAlignment.Right };
            canvas.Children.Add(LabelUp);
            Canvas.SetRight(LabelUp, 0);

            var Line = new System.Windows.Shapes.Line { X2 = 95, Fill = Brushes.Black, Stroke = Brushes.Black };
            // Both bindings track the canvas's actual size, so the line's end replaces the initial
            // X2 of 95 once layout runs and follows later resizes.
            Line.SetBinding(System.Windows.Shapes.Line.Y2Property, new System.Windows.Data.Binding("ActualHeight") { Source = canvas });
            Line.SetBinding(System.Windows.Shapes.Line.X2Property, new System.Windows.Data.Binding("ActualWidth") { Source = canvas });
            canvas.Children.Add(Line);

            // The recorded cell keeps the default zero borders and transparent brush; the borders
            // argument reaches only the visual. The value reads like "Down \ Up".
            dataTable[row][col] = new CellValue(true)
            {
                Value = $"{TitleDown} \\ {TitleUp}",
            };

            return addContentToGrid(bodyGrid, row, col, canvas, borders);
        }

        public ReportTable LastReportTable
        {
            get { return dataTable; }
            protected set { dataTable = value; }
        }
    }

    public class CellValue
    {
        private bool _hasSpliter;

        /// <summary>
        /// Defaults are zero borders, a transparent brush and a null Value, so padding cells carry
        /// no styling.
        /// </summary>
        public CellValue(bool _hasSpliter)
        {
            borders = new Thickness(0d, 0d, 0d, 0d);
            ColorBrush = Brushes.Transparent;
            Value = null;
            this._hasSpliter = _hasSpliter;
        }

        public System.Windows.Thickness borders { get; set; }

        public SolidColorBrush ColorBrush { get; set; }

        public object Value { get; set; }

        public bool HasSpliter => _hasSpliter;
    }

    public class ReportTable
    {
        private List<CellValues> _values;

        public ReportTable()
        {
            // Starting with one row keeps RowCount at least 1, so the Max in ColumnCount always
            // has a row to read and returns 0 for an empty table.
            _values = new List<CellValues>() { new CellValues() };
        }

        /// <summary>
        /// Reading a row never fails for a non-negative index because the row is created if
        /// missing. A negative index throws with a localized message.
        /// </summary>
        public CellValues this[int i]
        {
            get
            {
                if (i < 0)
                {
                    throw new InvalidOperationException(LocalizationService.Instance.GetValueOrDefault("ReportBase.Index0", "CellValues : Индекс не может быть меньше 0"));
                }

                ValidateRow(i);

                return _values[i];
            }
        }

        public int RowCount
        {
            get { return _values.Count; }
        }

        public int ColumnCount
        {
            get
            {
                // Rows can have different lengths, so this is the widest row, not a count shared
                // by every row.
                return _values.Max(m => m.Count);
            }
        }

        /// <summary>
        /// Appends empty rows until the index exists. With 1 row and row = 3, it adds three rows.
        /// </summary>
        private void ValidateRow(int row)
        {
            if (row >= _values.Count)
            {
                while (row >= _values.Count)
                {
                    _values.Add(new CellValues());
                }
            }
        }
    }

    public class CellValues : List<CellValue>
    {
        /// <summary>
        /// This hides List's indexer, so the padding and null behaviour apply only when the object
        /// is used as CellValues.
        /// </summary>
        public new CellValue this[int i]
        {
            get
            {
                // Out-of-range reads return null instead of throwing, so callers must handle
                // absent cells.
                if (i >= Count || i < 0)
                {
                    return null;
                }

                return base[i];
            }
            set
            {
                if (i < 0)
                {
                    throw new InvalidOperationException(LocalizationService.Instance.GetValueOrDefault("ReportBase.Index0", "CellValues : Индекс не может быть меньше 0"));
                }

                // Pads with blank cells before assigning. With Count 0 and i = 2, it adds three
                // cells and then overwrites index 2.
                if (i >= Count)
                {
                    while (i >= Count)
                    {
                        Add(new CellValue(false));
                    }
                }

                base[i] = value;
            }
        }
    }
}
