/*
 * Design-time subclass built with the parameterless base constructor, so no services are set.
 */
using Dorleria.NetExam.Service;

namespace Dorleria.NetExam.ViewModels.Design.DataModels
{
    public class DesignTimeGimsLeafGroupProviderViewModel : GimsLeafGroupProviderViewModel
    {
        public DesignTimeGimsLeafGroupProviderViewModel() : base()
        {
        }
    }
}
