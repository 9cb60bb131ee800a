using FFImageLoading.Forms;
using FontAwesome;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTaskView : SlideOverKit.MenuContainerPage
    {
        public AddTaskView()
        {
            InitializeComponent();
            imagesCV.ItemTemplate = CreateImageTemplate();
            attachmentsCV.ItemTemplate = CreateAttachmentTemplate();
        }

        private static DataTemplate CreateImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Each image item is expected to expose Url; attachment items are expected to
                // expose FileName.
                image.SetBinding(CachedImage.SourceProperty, "Url");

                return new ContentView
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    Content = new Frame
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(5),
                        BackgroundColor = Color.FromHex("#F0F0F0"),
                        CornerRadius = 5,
                        HeightRequest = 80,
                        WidthRequest = 80,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        Content = image
                    }
                };
            });
        }

        private static DataTemplate CreateAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var icon = new Label
                {
                    FontFamily = "FA-S",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    Text = FontAwesomeIcons.File
                };

                var fileName = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    MaxLines = 2
                };
                fileName.SetBinding(Label.TextProperty, "FileName");

                var stack = new StackLayout
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    Orientation = StackOrientation.Vertical
                };
                stack.Children.Add(icon);
                stack.Children.Add(fileName);

                return new ContentView
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    Content = new Frame
                    {
                        Padding = new Thickness(5),
                        BackgroundColor = Color.FromHex("#F0F0F0"),
                        CornerRadius = 5,
                        HeightRequest = 80,
                        WidthRequest = 80,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        Content = stack
                    }
                };
            });
        }
    }
}
