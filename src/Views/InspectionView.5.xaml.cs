using GarroVia.Core.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;
using SlideOverKit;

namespace GarroVia.Core.Views
{
    [XamlFilePath("Views\\InspectionView.xaml")]
    public partial class InspectionView : MenuContainerPage
    {
        private DataTemplate CreateInspectionItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own grid
            // and labels.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The image column sizes to the picture's 70 width request, and the details column
                // takes the rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var image = new CachedImage
                {
                    HeightRequest = 40,
                    WidthRequest = 70
                };
                image.SetBinding(CachedImage.SourceProperty, "Image");
                grid.Children.Add(image);

                var details = new StackLayout
                {
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // The details stack goes in column 1, to the right of the image, which stays in
                // column 0.
                Grid.SetColumn(details, 1);

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                details.Children.Add(nameLabel);

                var registrationLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                registrationLabel.SetBinding(Label.TextProperty, "Registration");
                details.Children.Add(registrationLabel);

                var fleetLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // Rows without a fleet number hide the whole caption and number pair. The
                // converter is looked up once, when a row is built, and if no resource has that
                // key the binding gets no converter and the raw value is passed to IsVisible.
                fleetLayout.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("FleetNumber", converter: FindResource("InverseIsNullConverter") as IValueConverter));

                var fleetCaption = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    Text = "Fleet#",
                    TextColor = Color.DimGray
                };
                fleetLayout.Children.Add(fleetCaption);

                var fleetNumberLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                // Shows as "Fleet# - 42" next to the caption when FleetNumber is 42.
                fleetNumberLabel.SetBinding(Label.TextProperty, new Binding("FleetNumber", stringFormat: " - {0}"));
                fleetLayout.Children.Add(fleetNumberLabel);

                details.Children.Add(fleetLayout);
                grid.Children.Add(details);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Looks in the page's own resources first and then in the application's, so a page entry
        /// overrides an app-wide one with the same key. Returns null when neither has the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
