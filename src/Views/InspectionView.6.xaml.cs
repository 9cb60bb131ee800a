using System;
using System.Linq;
using System.Threading.Tasks;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Core.ViewModels;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionView : MenuContainerPage
    {
        public InspectionView()
        {
            InitializeComponent();
        }

        protected override void OnAnalyticsEvent()
        {
            Services.Analytics.TrackPageView(this);
        }

        async void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            ItemsListView.ScrollTo(((InspectionViewModel)BindingContext).SelectedItem, ScrollToPosition.End, true);
            // The short pause lets the scroll get under way before the button animates.
            await Task.Delay(200);
            // Grows the button to 1.2 over 500 ms, then back to 1.0 over 100 ms, to draw the eye
            // to it.
            AddPhotoButton.ScaleTo(1.2, 500, Easing.SinOut).ContinueWith((val) => AddPhotoButton.ScaleTo(1.0, 100, Easing.SinIn));
        }

        private sealed partial class aw
        {
            internal object LoadDataTemplate()
            {
                var rootElement = root.FindByName("rootElement");

                var observationTypePicker = new Picker
                {
                    Title = "Observation Type",
                    ItemDisplayBinding = new Binding("Name")
                };
                // The cell's BindingContext is the item, so the type list is read from the page's
                // view model through rootElement rather than from the item.
                observationTypePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("BindingContext.ObservationTypes", source: rootElement));
                // All three pickers share this handler, so every choice triggers the scroll and
                // the button pulse.
                observationTypePicker.SelectedIndexChanged += root.Picker_SelectedIndexChanged;
                observationTypePicker.SetBinding(Picker.SelectedItemProperty, new Binding("ObservationType"));

                var observationPicker = new Picker
                {
                    Title = "Observation",
                    ItemDisplayBinding = new Binding("Name")
                };
                // Observation stays disabled until an observation type is chosen; the converter
                // turns a null ObservationType into false.
                observationPicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("ObservationType", converter: FindConverter("InverseIsNullConverter")));
                observationPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AvailableObservations"));
                observationPicker.SelectedIndexChanged += root.Picker_SelectedIndexChanged;
                observationPicker.SetBinding(Picker.SelectedItemProperty, new Binding("Observation"));

                var actionPicker = new Picker
                {
                    Title = "Action",
                    ItemDisplayBinding = new Binding("Action.Name")
                };
                // Same chain one step on: actions unlock only once an observation is set, and
                // their list comes from that observation.
                actionPicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("Observation", converter: FindConverter("InverseIsNullConverter")));
                actionPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Observation.AvailableActions"));
                actionPicker.SelectedIndexChanged += root.Picker_SelectedIndexChanged;
                actionPicker.SetBinding(Picker.SelectedItemProperty, new Binding("ObservationAction"));

                var removeButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    FontFamily = "FA-S",
                    HorizontalOptions = LayoutOptions.End,
                    Text = "\uF00D",
                    TextColor = Color.Black,
                    WidthRequest = 50d
                };
                removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OnRemoveObservationTask", source: rootElement));
                // "." passes the item itself, so the remove command knows which entry to drop.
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
                // Resources are searched nearest parent first, then the application; the first
                // match wins. If no level holds the key, null is returned and the binding runs
                // without a converter.
                foreach (var parent in parentValues.OfType<VisualElement>())
                {
                    if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
                        return (IValueConverter)value;
                }

                object appValue = null;
                Application.Current?.Resources?.TryGetValue(key, out appValue);
                return (IValueConverter)appValue;
            }
        }
    }
}
