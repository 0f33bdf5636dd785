/*
 * Exposes the static ProgressForm show and close calls through the progress service interface.
 */
using Dorleria.NetExam.Forms;

namespace Dorleria.NetExam.Service
{
    internal class ProgressFormService : IProgressFormService
    {
        public void ShowProgress(string message)
        {
            ProgressForm.ShowProgress(message);
        }

        public void CloseProgress()
        {
            ProgressForm.CloseProgress();
        }
    }
}
