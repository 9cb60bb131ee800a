/*
 * Contract for showing and hiding a progress indicator; a ShowProgress call without a title uses
 * "Loading...".
 */
namespace GarroVia.Core.Controls
{
    public interface IProgressService
    {
        void ShowProgress(string title = "Loading...");
        void HideProgress();
    }
}
