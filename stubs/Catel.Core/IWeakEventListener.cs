// Stand-in for Catel.Core 4 (not served): IWeakEventListener.

namespace Catel
{
    public interface IWeakEventListener
    {
        void Detach();
    }
}
