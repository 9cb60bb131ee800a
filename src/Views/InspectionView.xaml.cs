/*
 * Code-behind for an inspection page that connects several lists to an InspectionViewModel and
 * builds each list's cell layout in code. Item taps go into the view model's selection properties.
 * When the last entry of DisplaySelection comes into view, LoadNext fetches more, and every picker
 * change in an observation task row calls CalcCanSave. A slide-over filter panel shares the page's
 * binding context. It is toggled by a "Filter" message from the view model or by OnFilterChanged.
 * Observation task rows reach the page's view model through the element named "rootElement", using
 * a nested template class.
 */
using FFImageLoading.Forms;
using FontAwesome;
using GarroVia.Core.Controls;
using GarroVia.Core.ViewModels;
using Newtonsoft.Json.Linq;
using SlideOverKit;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionView : MenuContainerPage
    {
        /// <summary>
        /// Filter panel created with the page; it becomes the SlideMenu, and
        /// OnBindingContextChanged keeps its BindingContext equal to the page's.
        /// </summary>
        InspectionFilterView _filtersView = new InspectionFilterView();
        public InspectionView()
        {
            InitializeComponent();

            // Installing the panel as SlideMenu is what gives Filter a SlideMenu.IsShown state to
            // test and show/hide actions to call.
            SlideMenu = _filtersView;

            // Any InspectionViewModel can send "Filter"; the sender is ignored and the panel is
            // simply toggled.
            MessagingCenter.Subscribe<InspectionViewModel>(this, "Filter", (sender) => Filter());

            // All three lists share one handler, which compares the appearing item against
            // vm.DisplaySelection whichever list raised the event.
            lvTyres.ItemAppearing += LvVehicles_ItemAppearing;
            lvSites.ItemAppearing += LvVehicles_ItemAppearing;
            lvSpares.ItemAppearing += LvVehicles_ItemAppearing;
            lvTyres.ItemTemplate = CreateTyreItemTemplate();
            lvSites.ItemTemplate = CreateSiteItemTemplate();
            // The spares list reuses the vehicle layout, so its items are bound through Image,
            // Name, Registration and FleetNumber.
            lvSpares.ItemTemplate = CreateVehicleItemTemplate();
            // The template object is given this page so each row can reach the page's named
            // element, resources and picker handler.
            lvObservationTasks.ItemTemplate = new DataTemplate(new ObservationTaskCellTemplate(this).LoadDataTemplate);
        }

        /// <summary>
        /// Requires BindingContext to be a ViewModelBase, since the `as` cast result is used
        /// directly; UnloadAsync is not awaited, so base.OnDisappearing runs without waiting for
        /// it.
        /// </summary>
        protected override void OnDisappearing()
        {
            (BindingContext as ViewModels.Base.ViewModelBase).UnloadAsync();

            base.OnDisappearing();
        }

        /// <summary>
        /// A selected item of another type becomes null through `as`, which clears SelectedTyre.
        /// </summary>
        private void lvTyres_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as InspectionViewModel).SelectedTyre = e.SelectedItem as Models.APIModels.TyreOverview;
        }

        private void lvSites_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as InspectionViewModel).SelectedSite = e.SelectedItem as Models.APIModels.Site;
        }

        private void lvVehicles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as InspectionViewModel).SelectedVehicle = e.SelectedItem as Models.Vehicle.VehicleOverview;
        }

        /// <summary>
        /// Clearing the selection at once leaves no row highlighted and lets the same row be tapped
        /// again; the reset itself raises this event once more with a null item.
        /// </summary>
        private void lvObservationTasks_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            lvObservationTasks.SelectedItem = null;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            (BindingContext as InspectionViewModel).CalcCanSave();
        }

        /// <summary>
        /// Loads the next page when the appearing item is the last of DisplaySelection. With 20
        /// items, index 19 gives Count - 1 == 19 and LoadNext runs. An item missing from the
        /// collection gives -1, which matches only when the collection is empty.
        /// </summary>
        private async void LvVehicles_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var vm = BindingContext as InspectionViewModel;

            // e.Item is typed object; as dynamic, IndexOf binds at run time to whatever element
            // type DisplaySelection holds.
            dynamic item = e.Item;

            int last = vm.DisplaySelection.IndexOf(item);

            if (vm.DisplaySelection.Count - 1 == last)
            {
                // Nothing here stops a repeat call if the last item appears again before new items
                // arrive.
                await vm.LoadNext();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Re-copied on every change so the filter panel always works on the same view model as
            // the page.
            _filtersView.BindingContext = BindingContext;
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// Toggles the panel: shown means hide, hidden means show; ?.Invoke does nothing while an
        /// action is unset.
        /// </summary>
        void Filter()
        {
            if (SlideMenu.IsShown)
            {
                HideMenuAction?.Invoke();
            }
            else
            {
                ShowMenuAction?.Invoke();
            }
        }

        /// <summary>
        /// Tyre rows use a four-column grid of Auto caption columns and Star value columns. Row 0
        /// holds the serial line across all four columns. Rows 1–2 hold two caption/value pairs
        /// side by side, and row 3 holds only Size on the left.
        /// </summary>
        private static DataTemplate CreateTyreItemTemplate()
        {
            return new DataTemplate(() =>
            {
                double microFontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

                // Captions are right-aligned in their Auto column so the trailing dash sits
                // against its value.
                Label CreateCaptionLabel(string text, int row, int column)
                {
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

                // Binds to the given property path on the row's item, so "Casing" shows
                // item.Casing.
                Label CreateValueLabel(string path, int row, int column)
                {
                    var valueLabel = new Label
                    {
                        FontSize = microFontSize,
                    };
                    Grid.SetRow(valueLabel, row);
                    Grid.SetColumn(valueLabel, column);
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
                // Row and column default to 0, so only the span must be set for the serial line to
                // cover the full width.
                Grid.SetColumnSpan(serialLayout, 4);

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

		/// <summary>
		/// Site rows are one column with two rows: the bold Name in row 0 and, through the nested
		/// path "SiteType.Name", the site type's name in row 1.
		/// </summary>
		private DataTemplate CreateSiteItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Padding = new Thickness(10),
					ColumnSpacing = 0,
					RowSpacing = 0
				};

				var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
				nameLabel.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(nameLabel);

				var siteTypeLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
				Grid.SetRow(siteTypeLabel, 1);
				siteTypeLabel.SetBinding(Label.TextProperty, "SiteType.Name");
				grid.Children.Add(siteTypeLabel);

				return new ViewCell { View = grid };
			});
		}

        /// <summary>
        /// Vehicle rows put a 70×40 image in an Auto column and the text details in the remaining
        /// Star column.
        /// </summary>
        private DataTemplate CreateVehicleItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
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
                // The fleet line is visible only when FleetNumber is not null; the converter is
                // looked up each time the template creates a row.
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
                // The format adds the separator, so FleetNumber 42 reads "Fleet#" then " - 42".
                fleetNumberLabel.SetBinding(Label.TextProperty, new Binding("FleetNumber", stringFormat: " - {0}"));
                fleetLayout.Children.Add(fleetNumberLabel);

                details.Children.Add(fleetLayout);
                grid.Children.Add(details);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Both dictionaries are null-checked so the lookup also works when no resources are set or
        /// Application.Current is null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }

        /// <summary>
        /// Holds the page so LoadDataTemplate, passed to DataTemplate as the factory, can reach
        /// page members each time it builds a row.
        /// </summary>
        private sealed class ObservationTaskCellTemplate
        {
            readonly InspectionView root;
            internal ObservationTaskCellTemplate(InspectionView root) { this.root = root; }

            internal object LoadDataTemplate()
            {
                // Each row's own context is its task, so bindings that need the page's view model
                // use this named element as their source.
                var rootElement = root.FindByName("rootElement");

                var observationTypePicker = new Picker
                {
                    Title = "Observation Type",
                    ItemDisplayBinding = new Binding("Name")
                };
                // Types come from the page's view model, while the chosen type is bound two-way
                // (the Picker.SelectedItem default) to the task's ObservationType.
                observationTypePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("BindingContext.ObservationTypes", source: rootElement));
                // All three pickers share this handler, so every choice recomputes CanSave.
                observationTypePicker.SelectedIndexChanged += root.Picker_SelectedIndexChanged;
                observationTypePicker.SetBinding(Picker.SelectedItemProperty, new Binding("ObservationType"));

                var observationPicker = new Picker
                {
                    Title = "Observation",
                    ItemDisplayBinding = new Binding("Name")
                };
                // The pickers cascade: Observation is enabled only once a type is chosen and lists
                // the task's AvailableObservations.
                observationPicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("ObservationType", converter: FindConverter("InverseIsNullConverter")));
                observationPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AvailableObservations"));
                observationPicker.SelectedIndexChanged += root.Picker_SelectedIndexChanged;
                observationPicker.SetBinding(Picker.SelectedItemProperty, new Binding("Observation"));

                var actionPicker = new Picker
                {
                    Title = "Action",
                    ItemDisplayBinding = new Binding("Action.Name")
                };
                // Action is enabled only once an observation is chosen; its entries come from that
                // observation and display their Action.Name.
                actionPicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("Observation", converter: FindConverter("InverseIsNullConverter")));
                actionPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Observation.AvailableActions"));
                actionPicker.SelectedIndexChanged += root.Picker_SelectedIndexChanged;
                actionPicker.SetBinding(Picker.SelectedItemProperty, new Binding("ObservationAction"));

                // "FA-S" is the font family name used for the Font Awesome Times glyph, drawn as a
                // transparent 50-wide button at the row's end.
                var removeButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    FontFamily = "FA-S",
                    HorizontalOptions = LayoutOptions.End,
                    Text = FontAwesomeIcons.Times,
                    TextColor = Color.Black,
                    WidthRequest = 50d
                };
                // The command lives on the page's view model; the "." parameter passes this row's
                // task so the view model knows which one to remove.
                removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OnRemoveObservationTask", source: rootElement));
                removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                var stackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                stackLayout.Children.Add(observationTypePicker);
                stackLayout.Children.Add(observationPicker);
                stackLayout.Children.Add(actionPicker);
                stackLayout.Children.Add(removeButton);

                var grid = new Grid();
                grid.Children.Add(stackLayout);

                return new ViewCell { View = grid };
            }

            private IValueConverter FindConverter(string key)
            {
                // The page's resources are searched first, then the application's; the first
                // match wins. If neither holds the key, null is returned and the binding runs
                // without a converter.
                return (IValueConverter)root.FindResource(key);
            }
        }
    }
}
