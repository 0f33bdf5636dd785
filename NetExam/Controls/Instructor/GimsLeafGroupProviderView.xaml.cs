using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Фильтр тем ГИМС: типы судов и районы плавания
    /// </summary>
    public partial class GimsLeafGroupProviderView : UserControl
    {
        public GimsLeafGroupProviderView()
        {
            InitializeComponent();
        }
    }
}
