/*
 * Declares an awaitable alert taking a message, a title and a button label.
 */
using System.Threading.Tasks;

namespace GarroVia.Services
{
    public interface IDialogService
    {
        Task ShowAlertAsync(string message, string title, string buttonLabel);
    }
}
