namespace Dorleria.NetExam.ViewModels
{
    public class DefaultLeafGroupProviderViewModel: EditorLeafGroupProviderViewModelBase
    {
        public DefaultLeafGroupProviderViewModel()
            : base()
        {
        }
    }
}
