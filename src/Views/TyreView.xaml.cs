/*
 * Shows a tyre page whose list of observations is built in code and whose secondary toolbar
 * entries follow the view model's state. The constructor wires three toolbar items to view model
 * commands but adds none of them; TyreView_PropertyChanged adds or removes them whenever
 * CanInspect or CanMove is reported as changed. Each list row is built by
 * CreateObservationActionCell, and its menu button routes through IconButton_Clicked to the view
 * model's observation command. Converters for those rows are looked up by FindResource, page
 * resources first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Core.ViewModels;
using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TyreView : ContentPage
    {
        /// <summary>
        /// Created once per page and reused, so later add/remove calls and the Contains checks all
        /// work on these same instances.
        /// </summary>
        ToolbarItem moveToSiteToolbarItem = new ToolbarItem { Text = "Move to Site", Order = ToolbarItemOrder.Secondary },
                    moveToSpareToolbarItem = new ToolbarItem { Text = "Move to Spare", Order = ToolbarItemOrder.Secondary },
                    inspectToolbarItem = new ToolbarItem { Text = "Inspect", Order = ToolbarItemOrder.Secondary };
        public TyreView()
        {
            // Must run first, since the view model cast below reads BindingContext, which has to
            // be a TyreViewModel by this point.
            InitializeComponent();
            lvObservations.ItemTemplate = new DataTemplate(CreateObservationActionCell);
            var vm = (BindingContext as TyreViewModel);
            // Toolbar items appear only once a change to CanInspect or CanMove is raised after
            // this subscription; values already true at this point add nothing.
            vm.PropertyChanged += TyreView_PropertyChanged;
            moveToSiteToolbarItem.Command = vm.OnMoveToSite;
            moveToSpareToolbarItem.Command = vm.OnMoveToSpare;
            inspectToolbarItem.Command = vm.OnInspect;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Keeps ToolbarItems in step with the flags: the Contains checks make repeated true or
        /// false notifications harmless, so an item is never added twice or removed when absent.
        /// </summary>
        private void TyreView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (BindingContext as TyreViewModel);
            if (e.PropertyName == nameof(vm.CanInspect))
            {
                if (vm.CanInspect)
                {
                    if (!ToolbarItems.Contains(inspectToolbarItem))
                        ToolbarItems.Add(inspectToolbarItem);
                }
                else
                {
                    if (ToolbarItems.Contains(inspectToolbarItem))
                        ToolbarItems.Remove(inspectToolbarItem);
                }
            }
            // Both move items share the one CanMove flag, so they are always added or removed
            // together.
            if (e.PropertyName == nameof(vm.CanMove))
            {
                if (vm.CanMove)
                {
                    if (!ToolbarItems.Contains(moveToSiteToolbarItem))
                        ToolbarItems.Add(moveToSiteToolbarItem);
                    if (!ToolbarItems.Contains(moveToSpareToolbarItem))
                        ToolbarItems.Add(moveToSpareToolbarItem);
                }
                else
                {
                    if (ToolbarItems.Contains(moveToSiteToolbarItem))
                        ToolbarItems.Remove(moveToSiteToolbarItem);
                    if (ToolbarItems.Contains(moveToSpareToolbarItem))
                        ToolbarItems.Remove(moveToSpareToolbarItem);
                }
            }
        }

        /// <summary>
        /// The button's BindingContext is the row's bound item, taken from the cell. The
        /// null-conditional call skips the command when OnSelectObservation is null.
        /// </summary>
        private void IconButton_Clicked(object sender, EventArgs e)
        {
            var observation = (TyreObservation)((Button)sender).BindingContext;
            (BindingContext as TyreViewModel).OnSelectObservation?.Execute(observation);
        }

        /// <summary>
        /// DataTemplate calls this once per cell it creates, so every row gets its own grid, labels
        /// and button. Layout is three auto rows and three columns: icons on the left spanning all
        /// rows, stacked text in the star-sized middle column, and the menu button on the right.
        /// </summary>
        private ViewCell CreateObservationActionCell()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The info icon and the warning icon share one spot. They bind the same Notifyable
            // value, this one through the inverse converter, so for a true value only the warning
            // icon shows and for a false value only the info icon.
            var infoIcon = new Label
            {
                FontFamily = "FA-S",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "\uF05A",
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRowSpan(infoIcon, 3);
            infoIcon.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("ObservationAction.Observation.Notifyable", converter: (IValueConverter)FindResource("InverseBoolConverter")));
            grid.Children.Add(infoIcon);

            var warningIcon = new Label
            {
                FontFamily = "FA-S",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "\uF071",
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRowSpan(warningIcon, 3);
            warningIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("ObservationAction.Observation.Notifyable"));
            grid.Children.Add(warningIcon);

            var typeLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            Grid.SetRow(typeLabel, 0);
            Grid.SetColumn(typeLabel, 1);
            typeLabel.SetBinding(Label.TextProperty, new Binding("ObservationAction.Observation.Type.Name"));
            grid.Children.Add(typeLabel);

            var observationLabel = new Label();
            Grid.SetRow(observationLabel, 1);
            Grid.SetColumn(observationLabel, 1);
            observationLabel.SetBinding(Label.TextProperty, new Binding("ObservationAction.Observation.Name"));
            grid.Children.Add(observationLabel);

            var actionLabel = new Label
            {
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetRow(actionLabel, 2);
            Grid.SetColumn(actionLabel, 1);
            actionLabel.SetBinding(Label.TextProperty, new Binding("ObservationAction.Action.Name"));
            grid.Children.Add(actionLabel);

            var menuButton = new Button
            {
                Margin = new Thickness(3),
                BackgroundColor = Color.Transparent,
                FontFamily = "FA-S",
                HorizontalOptions = LayoutOptions.End,
                Text = "\uF142",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 50
            };
            Grid.SetRowSpan(menuButton, 3);
            Grid.SetColumn(menuButton, 2);
            menuButton.Clicked += IconButton_Clicked;
            // Visibility comes from passing the row's Task value through IsNullConverter.
            menuButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Task", converter: (IValueConverter)FindResource("IsNullConverter")));
            grid.Children.Add(menuButton);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// A page-level entry wins over an application-level entry with the same key; the
        /// application dictionary is read only when the page has no resources or lacks the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
