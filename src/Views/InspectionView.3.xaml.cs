using SlideOverKit;
using Xamarin.Forms;

namespace GarroVia.Core.Views
{
    public partial class InspectionView : MenuContainerPage
    {
        private static DataTemplate CreateInspectionItemTemplate()
        {
            // The factory runs once per realised cell, so every row gets its own labels and
            // bindings. Reusing controls across calls would place one view in several parents.
            return new DataTemplate(() =>
            {
                // The size is looked up inside the factory, so every cell reads the platform's
                // current Micro size.
                double microFontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

                Label CreateCaptionLabel(string text, int row, int column)
                {
                    // End alignment right-aligns captions within their Auto column, so each dash
                    // sits against its value.
                    var captionLabel = new Label
                    {
                        FontSize = microFontSize,
                        HorizontalOptions = LayoutOptions.End,
                        Text = text,
                        TextColor = Color.Gray,
                    };
                    Grid.SetRow(captionLabel, row);
                    Grid.SetColumn(captionLabel, column);
                    return captionLabel;
                }

                Label CreateValueLabel(string path, int row, int column)
                {
                    var valueLabel = new Label
                    {
                        FontSize = microFontSize,
                    };
                    Grid.SetRow(valueLabel, row);
                    Grid.SetColumn(valueLabel, column);
                    // The path resolves against each cell's BindingContext, which is its list
                    // item.
                    valueLabel.SetBinding(Label.TextProperty, path);
                    return valueLabel;
                }

                var serialCaptionLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Text = "Serial# - ",
                    TextColor = Color.Gray,
                };
                var serialLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                };
                serialLabel.SetBinding(Label.TextProperty, "Serial");
                // Zero spacing puts the value right after the caption, whose trailing space is the
                // only gap.
                var serialLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0.0,
                    Children =
                    {
                        serialCaptionLabel,
                        serialLabel,
                    },
                };
                // Rows are never declared, so the grid adds them from the row indices used. The
                // serial layout sits in row 0, column 0 by default and spans all four columns.
                Grid.SetColumnSpan(serialLayout, 4);

                // Columns form two caption/value pairs. Auto caption columns take the width of
                // their widest caption, and the two Star value columns split the remaining width
                // equally.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                    Padding = new Thickness(10.0),
                    ColumnSpacing = 0.0,
                    RowSpacing = 0.0,
                    Children =
                    {
                        serialLayout,
                        CreateCaptionLabel("Casing -", 1, 0),
                        CreateValueLabel("Casing", 1, 1),
                        CreateCaptionLabel("Life -", 2, 0),
                        CreateValueLabel("Life", 2, 1),
                        CreateCaptionLabel("Pattern -", 1, 2),
                        CreateValueLabel("Pattern", 1, 3),
                        CreateCaptionLabel("Location -", 2, 2),
                        CreateValueLabel("Location", 2, 3),
                        CreateCaptionLabel("Size -", 3, 0),
                        CreateValueLabel("Size", 3, 1),
                    },
                };

                return new ViewCell
                {
                    View = grid,
                };
            });
        }
    }
}
