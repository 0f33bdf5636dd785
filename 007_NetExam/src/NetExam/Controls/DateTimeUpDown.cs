/*
 * Makes the toolkit's date-time spinner step one minute per up or down press.
 */
using Xceed.Wpf.Toolkit;

namespace NetExam.Controls
{
	public class DateTimeUpDown : Xceed.Wpf.Toolkit.DateTimeUpDown
	{
		protected override void OnIncrement()
		{
			AddValue(1);
		}

		protected override void OnDecrement()
		{
			AddValue(-1);
		}

		private void AddValue(double value)
		{
			// Empty values, or a step from 00:00 down to -1 minutes, reset to DefaultValue instead
			// of going into the previous day.
			if (!Value.HasValue || Value.Value.TimeOfDay.TotalMinutes + value < 0)
			{
				Value = DefaultValue;
			}
			else
			{
				Value = Value.Value.AddMinutes(value);
			}
		}
	}
}
