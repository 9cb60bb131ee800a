using Xamarin.Forms;

namespace GarroVia.Core.Views {

    public partial class TaskView : ContentPage {

        private sealed partial class ProcessLogCellTemplate {

            internal object LoadDataTemplate() {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                for (int row = 0; row < 5; row++) {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var dateConverter = (IValueConverter)Application.Current.Resources["DatetimeLocalConverter"];

                grid.Children.Add(CreateCaption("Date -"), 0, 0);
                grid.Children.Add(CreateValue(new Binding("CreatedDate", converter: dateConverter)), 1, 0);
                grid.Children.Add(CreateCaption("Outcome -"), 2, 0);
                grid.Children.Add(CreateValue(new Binding("TaskOutcomeValue")), 3, 0);

                grid.Children.Add(CreateCaption("Actioned By -"), 0, 1);
                grid.Children.Add(CreateValue(new Binding("ActionedBy.DisplayName")), 1, 1);
                grid.Children.Add(CreateCaption("Assigned To -"), 2, 1);
                grid.Children.Add(CreateValue(new Binding("AssignedToUser.DisplayName")), 3, 1);

                var noteCaption = CreateCaption("Note -");
                noteCaption.VerticalOptions = LayoutOptions.Start;
                grid.Children.Add(noteCaption, 0, 2);
                grid.Children.Add(CreateValue(new Binding("Comment")), 1, 4, 2, 3);

                return new ViewCell { View = grid };
            }

            private static Label CreateCaption(string text) {
                return new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalOptions = LayoutOptions.End,
                    Text = text,
                    TextColor = Color.Gray
                };
            }

            private static Label CreateValue(BindingBase binding) {
                var label = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                label.SetBinding(Label.TextProperty, binding);
                return label;
            }
        }
    }
}
