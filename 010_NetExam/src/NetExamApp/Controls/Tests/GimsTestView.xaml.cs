/*
 * Code-behind for a view whose constructor only loads its XAML-defined controls.
 */
namespace Dorleria.NetExam.Controls.Tests
{
	public partial class GimsTestView
	{
		public GimsTestView()
		{
			InitializeComponent();
		}
	}
}
