/*
 * Code-behind for a compiled XAML page built on SlideOverKit's MenuContainerPage; all layout comes
 * from the markup.
 */
namespace GarroVia.Core.Views
{
    using SlideOverKit;
    using GarroVia.Core.ViewModels.Base;
    using GarroVia.Core.ViewModels;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;
    using FFImageLoading.Forms;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTaskView : MenuContainerPage
    {
        public EditTaskView() {
            // Builds the controls declared in XAML; they don't exist until this runs.
            InitializeComponent();
        }
    }
}
