using Acr.UserDialogs;
using FFImageLoading.Forms;
using GarroVia.Core.Constants;
using GarroVia.Core.Extensions;
using GarroVia.Core.Models;
using GarroVia.Core.ViewModels.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskView : ContentPage
    {
        /// <summary>
        /// Both templates share this color so photo and file tiles look the same.
        /// </summary>
        private static readonly Color TileBackgroundColor = Color.FromRgb(240, 240, 240);

        public TaskView()
        {
            InitializeComponent();
            // Both collections are created by InitializeComponent, so the templates must be
            // assigned after it or the fields are still null.
            imagesCV.ItemTemplate = CreateImageTemplate();
            attachmentsCV.ItemTemplate = CreateAttachmentTemplate();
        }

        private static DataTemplate CreateImageTemplate()
        {
            // The factory runs once for each tile it builds, so every tile gets its own image and
            // frame instead of sharing one view.
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // The binding is by name, so every photo item needs a readable Url property. A
                // misspelled name fails silently and leaves the tile empty.
                image.SetBinding(CachedImage.SourceProperty, "Url");

                var frame = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(5),
                    BackgroundColor = TileBackgroundColor,
                    CornerRadius = 5f,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Content = image
                };

                // The outer view adds 5 of margin and 5 of padding on each side. An 80x80 frame
                // therefore takes about 100x100 in the list.
                return new ContentView
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    Content = frame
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
                    Text = "\uF15B"
                };

                var fileName = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    MaxLines = 2
                };
                // The binding is by name, so every attachment item needs a FileName property.
                // Names longer than two lines are cut off.
                fileName.SetBinding(Label.TextProperty, "FileName");

                var stack = new StackLayout
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    Orientation = StackOrientation.Vertical
                };
                stack.Children.Add(icon);
                stack.Children.Add(fileName);

                var frame = new Frame
                {
                    Padding = new Thickness(5),
                    BackgroundColor = TileBackgroundColor,
                    CornerRadius = 5f,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Content = stack
                };

                return new ContentView
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    Content = frame
                };
            });
        }
    }
}
