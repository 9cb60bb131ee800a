/*
 * Shows an alert on the current main page; the task completes when the user dismisses it.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarroVia.Services
{
    public class DialogService : IDialogService
    {
        public Task ShowAlertAsync(string message, string title, string buttonLabel)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, buttonLabel);
        }
    }
}
