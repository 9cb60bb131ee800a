using GarroVia.Core.Utils;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTaskView : SlideOverKit.MenuContainerPage
    {
    }
}
