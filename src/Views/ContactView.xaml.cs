/*
 * Code-behind for a content page whose XAML is compiled at build time; it only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactView : ContentPage
    {
        public ContactView() => InitializeComponent();
    }
}
