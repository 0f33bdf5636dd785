/*
 * Builds report cells in a WPF Grid and records each cell's text, borders and background in a
 * ReportTable, so a layout exists both as visuals and as plain data. Subclasses override
 * ExecuteReport and call addStringToGrid or CreateTitleSplitter. These write into dataTable and
 * then pass the visual to addContentToGrid for placement. ReportTable grows its rows when one is
 * read and CellValues grows its cells when one is written, so callers can use any non-negative
 * coordinate without sizing the table first.
 */
using Common;
using NetExam.DataAccess.DB.Entities;
using NetExam.DataAccess.DB.Filter;
using NetExam.DataAccess.Repositories;
using NetExam.DataAccess.Repositories.Impl;
using NetExam.Forms;
using NetExam.Providers;
using NetExam.Providers.Implements;
using SharedNetExam;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NetExam.Reports
{

	public class ReportBase
	{
		/// <summary>
		/// Each helper call writes one cell here at its row and column until a subclass replaces
		/// the table through LastReportTable.
		/// </summary>
		protected ReportTable dataTable = new ReportTable();
		public ReportBase()
		{
			CurrentFontSize = 14;
		}
		public double CurrentFontSize { get; set; }
		public virtual Panel ExecuteReport() { return null; }
		protected Label addStringToGrid(Grid bodyGrid, int row, int col, string content, Thickness borders = new Thickness(), SolidColorBrush brush = null)
		{
			Label label = new Label();
			label.Content = content;
			label.HorizontalAlignment = HorizontalAlignment.Stretch;
			label.VerticalAlignment = VerticalAlignment.Stretch;
			label.VerticalContentAlignment = VerticalAlignment.Center;
			label.HorizontalContentAlignment = HorizontalAlignment.Center;
			if (brush != null)
				label.Background = brush;
			// The object initializer runs after the constructor, so a null brush replaces
			// CellValue's transparent default with null.
			dataTable[row][col] = new CellValue(false)
			{
				borders = borders,
				ColorBrush = brush,
				Value = content
			};
			// The label becomes the content of a bordered ContentControl, so the label's parent
			// chain is that ContentControl and then the Border.
			addContentToGrid(bodyGrid, row, col, label, borders);
			return label;
		}
		/// <summary>
		/// Only the attached row and column are set; the caller must add the grid's row and column
		/// definitions.
		/// </summary>
		protected ContentControl addContentToGrid(Grid bodyGrid, int row, int col, object content, Thickness borders = new Thickness())
		{
			Border border = new Border();
			border.BorderBrush = Brushes.Black;
			border.BorderThickness = borders;
			border.Child = new ContentControl();
			ContentControl contentControl = border.Child as ContentControl;
			contentControl.FontSize = CurrentFontSize;
			contentControl.Content = content;
			contentControl.HorizontalContentAlignment = HorizontalAlignment.Center;
			contentControl.VerticalContentAlignment = VerticalAlignment.Center;
			bodyGrid.Children.Add(border);
			// Position is set on the Border because it is the grid's direct child, not the inner
			// control.
			Grid.SetRow(border, row);
			Grid.SetColumn(border, col);
			return contentControl;
		}
		/// <summary>
		/// TitleDown sits bottom-left and TitleUp top-right, split by a diagonal; the table stores
		/// both joined by a backslash with HasSpliter true.
		/// </summary>
		protected ContentControl CreateTitleSplitter(Grid bodyGrid, int row, int col, string TitleDown, string TitleUp, Thickness borders = new Thickness(), SolidColorBrush brush = null)
		{
			Canvas canvas = new Canvas();
			if (brush != null)
				canvas.Background = brush;
			Label ld = new Label();
			ld.Content = TitleDown;
			canvas.Children.Add(ld);
			Canvas.SetBottom(ld, 2);
			Label lu = new Label();
			lu.Content = TitleUp;
			lu.HorizontalAlignment = HorizontalAlignment.Right;
			lu.HorizontalContentAlignment = HorizontalAlignment.Right;
			canvas.Children.Add(lu);
			Canvas.SetRight(lu, 0);
			Line line = new Line();
			line.X2 = 95;
			line.Fill = Brushes.Black;
			line.Stroke = Brushes.Black;
			// X1 and Y1 stay at zero, so binding Y2 and X2 to the canvas's actual size makes the
			// diagonal run corner to corner and follow resizes.
			Binding bindingHeight = new Binding("ActualHeight");
			bindingHeight.Source = canvas;
			line.SetBinding(Line.Y2Property, bindingHeight);
			Binding bindingWidth = new Binding("ActualWidth");
			bindingWidth.Source = canvas;
			line.SetBinding(Line.X2Property, bindingWidth);
			canvas.Children.Add(line);
			dataTable[row][col] = new CellValue(true)
			{
				Value = TitleDown + " \\ " + TitleUp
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
		public CellValue(bool _hasSpliter)
		{
			borders = new Thickness(0, 0, 0, 0);
			ColorBrush = Brushes.Transparent;
			Value = null;
			this._hasSpliter = _hasSpliter;
		}
		public Thickness borders { get; set; }
		public SolidColorBrush ColorBrush { get; set; }
		public object Value { get; set; }
		public bool HasSpliter { get { return _hasSpliter; } }
	}
	public class ReportTable
	{
		#region fields
		System.Collections.Generic.List<CellValues> _values;
		#endregion
		#region methods
		public ReportTable()
		{
			_values = new System.Collections.Generic.List<CellValues>();
			// Starting with one row means ColumnCount's Max always has at least one element.
			_values.Add(new CellValues());
		}
		#endregion
		#region properties
		/// <summary>
		/// Reading a row past the end appends empty rows: with one row, this[3] adds three and
		/// RowCount becomes 4. Negative indexes throw.
		/// </summary>
		public CellValues this[int i]
		{
			get
			{
				if (i < 0)
					throw new System.InvalidOperationException(Language.Instance.Get("ReportBase.Index0", "CellValues : Индекс не может быть меньше 0"));
				ValidateRow(i);
				return _values[i];
			}
		}
		public int RowCount { get { return _values.Count; } }
		public int ColumnCount
		{
			get
			{
				return _values.Max(m => m.Count);
			}
		}
		#endregion
		void ValidateRow(int row)
		{
			if (row >= _values.Count)
			{
				while (row >= _values.Count)
					_values.Add(new CellValues());
			}
		}
	}
	public class CellValues : System.Collections.Generic.List<CellValue>
	{
		/// <summary>
		/// Hides List's indexer. A read out of range gives null, and a write past the end pads with
		/// CellValue(false): with Count 2, setting [5] adds four. Access through a
		/// List&lt;CellValue&gt; reference skips these rules.
		/// </summary>
		public new CellValue this[int i]
		{
			get
			{
				if (i >= Count || i < 0)
					return null;
				return base[i];
			}
			set
			{
				if (i < 0)
					throw new System.InvalidOperationException(Language.Instance.Get("ReportBase.Index0", "CellValues : Индекс не может быть меньше 0"));
				if (i >= Count)
					while (i >= Count)
						Add(new CellValue(false));
				base[i] = value;
			}
		}
	}
}
