/*
 * A view model for the no-internet screen that holds no state; InitializeAsync only defers to the
 * base.
 */
using GarroVia.Core.ViewModels.Base;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class NoInternetViewModel : ViewModelBase
    {
        public NoInternetViewModel()
        {
        }

        public override Task InitializeAsync(object navigationData)
        {
            return base.InitializeAsync(navigationData);
        }
    }
}
