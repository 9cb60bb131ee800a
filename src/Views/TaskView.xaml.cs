/*
 * Builds the task detail page entirely in code: toolbar commands, a loading spinner, and a task
 * section that shows or hides depending on whether the bound TaskBundle is null. Every value is
 * bound by path to the view model that ViewModelLocator wires up, so the page keeps no task state
 * of its own. Images and attachments appear in horizontal collection views that pass the selected
 * item to an open command. Task history is shown in a ListView whose cells use a four-column grid
 * template.
 */
using FFImageLoading.Forms;
using FontAwesome;
using GarroVia.Core.Controls;
using GarroVia.Core.Converters;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskView : ContentPage
    {
        /// <summary>
        /// Assigned in InitializeComponent. Each collection view is also the binding source for its
        /// own SelectedItem, which becomes the parameter of its open command.
        /// </summary>
        private CollectionView imagesCV;
        private CollectionView attachmentsCV;

        public TaskView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Every AppResource key must already exist in the application resources when the page is
        /// constructed. Grid rows 9 and 10 each hold two views bound with opposite null converters,
        /// so only one view in each pair is visible at a time.
        /// </summary>
        private void InitializeComponent()
        {
            object AppResource(string key) => Application.Current.Resources[key];

            var inverseBoolConverter = new InverseBoolConverter();
            var inverseIsNullConverter = new InverseIsNullConverter();
            var isNullConverter = new IsNullConverter();
            var doubleConverter = new DoubleConverter();
            var datetimeLocalConverter = new DatetimeLocalConverter();
            var localDepthConverter = new LocalDepthConverter();
            var localPressureConverter = new LocalPressureConverter();
            var countToBoolConverter = new CountToBoolConverter();

            var headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = AppResource("MontserratRegular") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AppResource("LittleSize") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("GreenColor") });
            headerLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });

            Resources = new ResourceDictionary
            {
                { "InverseBoolConverter", inverseBoolConverter },
                { "InverseIsNullConverter", inverseIsNullConverter },
                { "IsNullConverter", isNullConverter },
                { "DoubleConverter", doubleConverter },
                { "DatetimeLocalConverter", datetimeLocalConverter },
                { "LocalDepthConverter", localDepthConverter },
                { "LocalPressureConverter", localPressureConverter },
                { "CountToBoolConverter", countToBoolConverter },
                { "HeaderLabelStyle", headerLabelStyle },
            };

            Title = "Task";
            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);

            BindableToolbarItem CreateToolbarItem(string commandPath, string isVisiblePath, string glyph)
            {
                var item = new BindableToolbarItem();
                item.SetBinding(MenuItem.CommandProperty, commandPath);
                item.SetBinding(BindableToolbarItem.IsVisibleProperty, isVisiblePath);
                item.IconImageSource = new FontImageSource
                {
                    FontFamily = "FA-S",
                    Glyph = glyph,
                    Size = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                };
                return item;
            }

            ToolbarItems.Add(CreateToolbarItem("OnDelete", "CanRemoveTask", "\uF1F8"));
            ToolbarItems.Add(CreateToolbarItem("OnClaim", "CanClaimTask", "\uF007"));
            ToolbarItems.Add(CreateToolbarItem("OnEdit", "CanEditTask", "\uF304"));
            ToolbarItems.Add(CreateToolbarItem("OnRefresh", "CanEditTask", "\uF2F1"));

            var pageLayout = new StackLayout { Padding = new Thickness(10) };

            var taskLoadingIndicator = new ActivityIndicator
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 50,
            };
            taskLoadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("TaskBundle", converter: isNullConverter));
            pageLayout.Children.Add(taskLoadingIndicator);

            var taskLayout = new StackLayout();
            taskLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("TaskBundle", converter: inverseIsNullConverter));

            var infoGrid = new Grid { VerticalOptions = LayoutOptions.Start };
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            void AddCaption(string text, int row)
            {
                var caption = new Label { HorizontalOptions = LayoutOptions.End, Text = text };
                Grid.SetRow(caption, row);
                infoGrid.Children.Add(caption);
            }

            Label CreateValue(int row)
            {
                var value = new Label();
                Grid.SetRow(value, row);
                Grid.SetColumn(value, 1);
                return value;
            }

            var infoHeader = new Label { Style = headerLabelStyle, Text = "Task Information" };
            Grid.SetColumnSpan(infoHeader, 2);
            infoGrid.Children.Add(infoHeader);

            AddCaption("Title:", 1);
            var titleValue = CreateValue(1);
            titleValue.SetBinding(Label.TextProperty, "TaskBundle.Task.Title");
            infoGrid.Children.Add(titleValue);

            AddCaption("Status:", 2);
            var statusValue = CreateValue(2);
            statusValue.SetBinding(Label.TextProperty, "TaskBundle.Task.StatusValue");
            statusValue.SetBinding(Label.TextColorProperty, "TaskBundle.Task.StatusColor");
            infoGrid.Children.Add(statusValue);

            AddCaption("Assigned To:", 3);
            var assignedToValue = CreateValue(3);
            assignedToValue.SetBinding(Label.TextProperty, "TaskBundle.Task.AssignedToValue");
            infoGrid.Children.Add(assignedToValue);

            AddCaption("Assigned By:", 4);
            var assignedByValue = CreateValue(4);
            assignedByValue.SetBinding(Label.TextProperty, "TaskBundle.Task.CreatedByValue");
            infoGrid.Children.Add(assignedByValue);

            AddCaption("Priority:", 5);
            var priorityValue = CreateValue(5);
            priorityValue.SetBinding(Label.TextProperty, "TaskBundle.Task.Priority");
            infoGrid.Children.Add(priorityValue);

            AddCaption("Start Date:", 6);
            var startDateValue = CreateValue(6);
            startDateValue.SetBinding(Label.TextProperty, new Binding("TaskBundle.Task.StartDate", converter: datetimeLocalConverter));
            infoGrid.Children.Add(startDateValue);

            AddCaption("Due Date:", 7);
            var dueDateValue = CreateValue(7);
            dueDateValue.SetBinding(Label.TextProperty, new Binding("TaskBundle.Task.DueDate", converter: datetimeLocalConverter));
            dueDateValue.SetBinding(Label.TextColorProperty, "TaskBundle.Task.DateColor");
            infoGrid.Children.Add(dueDateValue);

            AddCaption("Notes:", 8);
            var notesValue = CreateValue(8);
            notesValue.SetBinding(Label.TextProperty, "TaskBundle.Task.Notes");
            infoGrid.Children.Add(notesValue);

            AddCaption("Tyre:", 9);
            var tyreValue = CreateValue(9);
            tyreValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("TaskBundle.Tyre", converter: inverseIsNullConverter));
            tyreValue.SetBinding(Label.TextProperty, "TaskBundle.Tyre.Serial");
            infoGrid.Children.Add(tyreValue);

            var noTyreValue = CreateValue(9);
            noTyreValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("TaskBundle.Tyre", converter: isNullConverter));
            noTyreValue.Text = "None";
            infoGrid.Children.Add(noTyreValue);

            AddCaption("Vehicle:", 10);
            var noVehicleValue = CreateValue(10);
            noVehicleValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("TaskBundle.Vehicle", converter: isNullConverter));
            noVehicleValue.Text = "None";
            infoGrid.Children.Add(noVehicleValue);

            var vehicleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(vehicleLayout, 10);
            Grid.SetColumn(vehicleLayout, 1);
            vehicleLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("TaskBundle.Vehicle", converter: inverseIsNullConverter));
            var vehicleName = new Label { VerticalOptions = LayoutOptions.Center };
            vehicleName.SetBinding(Label.TextProperty, "TaskBundle.Vehicle.Name");
            vehicleLayout.Children.Add(vehicleName);
            vehicleLayout.Children.Add(new Label { Text = " - ", VerticalOptions = LayoutOptions.Center });
            var vehicleRegistration = new Label { VerticalOptions = LayoutOptions.Center };
            vehicleRegistration.SetBinding(Label.TextProperty, "TaskBundle.Vehicle.Registration");
            vehicleLayout.Children.Add(vehicleRegistration);
            infoGrid.Children.Add(vehicleLayout);

            taskLayout.Children.Add(infoGrid);

            var imagesLayout = new StackLayout();
            imagesLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Images.Count", converter: countToBoolConverter));
            imagesLayout.Children.Add(new Label { Style = headerLabelStyle, Text = "Images" });
            imagesCV = new CollectionView
            {
                HeightRequest = 100,
                ItemsLayout = LinearItemsLayout.Horizontal,
                SelectionMode = SelectionMode.Single,
                VerticalOptions = LayoutOptions.Start,
            };
            imagesCV.SetBinding(ItemsView.ItemsSourceProperty, "Images");
            imagesCV.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "OnOpenImage");
            imagesCV.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItem", source: imagesCV));
            imagesCV.ItemTemplate = new DataTemplate(LoadImageTemplate);
            imagesLayout.Children.Add(imagesCV);
            taskLayout.Children.Add(imagesLayout);

            var attachmentsLayout = new StackLayout();
            attachmentsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachments.Count", converter: countToBoolConverter));
            attachmentsLayout.Children.Add(new Label { Style = headerLabelStyle, Text = "Attachments" });
            attachmentsCV = new CollectionView
            {
                HeightRequest = 100,
                ItemsLayout = LinearItemsLayout.Horizontal,
                SelectionMode = SelectionMode.Single,
                VerticalOptions = LayoutOptions.Start,
            };
            attachmentsCV.SetBinding(ItemsView.ItemsSourceProperty, "Attachments");
            attachmentsCV.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "OnOpenAttachment");
            attachmentsCV.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItem", source: attachmentsCV));
            attachmentsCV.ItemTemplate = new DataTemplate(LoadAttachmentTemplate);
            attachmentsLayout.Children.Add(attachmentsCV);
            taskLayout.Children.Add(attachmentsLayout);

            taskLayout.Children.Add(new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                Style = headerLabelStyle,
                Text = "Task History",
            });

            var logsLoadingIndicator = new ActivityIndicator
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 50,
            };
            logsLoadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "LoadingLogs");
            taskLayout.Children.Add(logsLoadingIndicator);

            var logsList = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.Default,
            };
            logsList.SetBinding(VisualElement.IsVisibleProperty, new Binding("LoadingLogs", converter: inverseBoolConverter));
            logsList.SetBinding(ListView.ItemsSourceProperty, "ProcessLogs");
            logsList.ItemTemplate = new DataTemplate(LoadProcessLogTemplate);
            taskLayout.Children.Add(logsList);

            pageLayout.Children.Add(taskLayout);

            Content = new ScrollView { Content = pageLayout };
        }

        /// <summary>
        /// Shared by the image and attachment tiles so both kinds of tile look the same.
        /// </summary>
        private static readonly Color TileBackgroundColor = Color.FromRgb(240, 240, 240);

        /// <summary>
        /// The DataTemplate calls this for each item it creates, so every item must expose a Url.
        /// The 80-unit frame plus 5 padding and 5 margin on each side comes to 100, which matches
        /// the collection views' HeightRequest.
        /// </summary>
        private static object LoadImageTemplate()
        {
            var image = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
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

            return new ContentView
            {
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                Content = frame
            };
        }

        /// <summary>
        /// Binds to each item's FileName. The name is limited to two lines so it fits inside the
        /// 80-unit tile under the icon.
        /// </summary>
        private static object LoadAttachmentTemplate()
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
        }

        /// <summary>
        /// A new ViewCell and grid are built for each log entry, so cells share no label instances.
        /// </summary>
        private static object LoadProcessLogTemplate() => new ProcessLogCellTemplate().LoadDataTemplate();

        private sealed class ProcessLogCellTemplate {

            internal object LoadDataTemplate() {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                for (int row = 0; row < 5; row++) {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                // This reads the application-level dictionary, not the page's Resources, so an app
                // resource named DatetimeLocalConverter must exist or the indexer throws.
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
                // The left, right, top and bottom arguments 1, 4, 2 and 3 make the comment span
                // columns 1 to 3 in row 2, so long notes use the full width after the caption.
                grid.Children.Add(CreateValue(new Binding("Comment")), 1, 4, 2, 3);

                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Captions are gray, micro-sized and right-aligned so they line up against the values
            /// in the next column.
            /// </summary>
            private static Label CreateCaption(string text) {
                return new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalOptions = LayoutOptions.End,
                    Text = text,
                    TextColor = Color.Gray
                };
            }

            /// <summary>
            /// Accepts any BindingBase so a caller can attach a converter, as the date binding
            /// does.
            /// </summary>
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
