/*
 * A Xamarin.Forms page whose whole layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullScreenImageView : ContentPage
    {
        public FullScreenImageView()
        {
            // Builds the XAML-declared controls; nothing on the page exists before this runs.
            InitializeComponent();
        }
    }
}
