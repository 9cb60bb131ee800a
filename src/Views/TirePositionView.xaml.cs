/*
 * A Xamarin.Forms page whose secondary toolbar offers mount, inspect and removal actions depending
 * on the tyre position held by its TirePositionViewModel. The constructor binds each item's
 * command by name to the view model, then subscribes to the view model's PropertyChanged. Each
 * change to TirePosition runs ManageToolbar, which adds or removes items in place.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Core.Converters;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using System.ComponentModel;

namespace GarroVia.Core.Views
{	
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TirePositionView : ContentPage
	{
        /// <summary>
        /// The items are created once and reused, so the toolbar's Contains and Remove checks match
        /// these same instances on every refresh.
        /// </summary>
        ToolbarItem tbiRemoveToSite = new ToolbarItem() { Text = "Remove to Site", Order = ToolbarItemOrder.Secondary };
        ToolbarItem tbiRemoveToSpare = new ToolbarItem() { Text = "Remove to Spare", Order = ToolbarItemOrder.Secondary };
        ToolbarItem tbiMount = new ToolbarItem() { Text = "Mount Tyre", Order = ToolbarItemOrder.Secondary };
        ToolbarItem tbiInspect = new ToolbarItem() { Text = "Inspect Tyre", Order = ToolbarItemOrder.Secondary };

        public TirePositionView ()
		{
			InitializeComponent ();

            // Each path names a command on the view model and resolves against the binding context
            // the item has once it is on the page.
            tbiRemoveToSite.SetBinding(MenuItem.CommandProperty, new Binding("OnRemoveToSite"));
            tbiRemoveToSpare.SetBinding(MenuItem.CommandProperty, new Binding("OnRemoveToSpare"));
            tbiMount.SetBinding(MenuItem.CommandProperty, new Binding("OnMount"));
            tbiInspect.SetBinding(MenuItem.CommandProperty, new Binding("OnInspect"));

            (BindingContext as TirePositionViewModel).PropertyChanged += TirePositionView_PropertyChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void TirePositionView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only TirePosition triggers a refresh, so a change to CanInspectVehicles alone leaves
            // the toolbar as it was.
            if (e.PropertyName == "TirePosition")
            {
                ManageToolbar((BindingContext as TirePositionViewModel).TirePosition);
            }
        }

        /// <summary>
        /// Without inspect rights no item shows; an empty position offers only Mount; a fitted tyre
        /// offers Inspect and both removals. Items already shown are not added again.
        /// </summary>
        private void ManageToolbar(TirePosition tirePosition)
        {
            if(!(BindingContext as TirePositionViewModel).CanInspectVehicles)
            {
                // Removing an item that is not shown does nothing, so every branch can run
                // repeatedly.
                ToolbarItems.Remove(tbiRemoveToSite);
                ToolbarItems.Remove(tbiRemoveToSpare);
                ToolbarItems.Remove(tbiInspect);
                ToolbarItems.Remove(tbiMount);
            }
            else if (tirePosition.CurrentLocation == null)
            {
                ToolbarItems.Remove(tbiRemoveToSite);
                ToolbarItems.Remove(tbiRemoveToSpare);
                ToolbarItems.Remove(tbiInspect);
                if (!ToolbarItems.Contains(tbiMount))
                    ToolbarItems.Add(tbiMount);
            }
            else
            {
                ToolbarItems.Remove(tbiMount);
                // The three items are always added and removed together, so Inspect's presence
                // stands for all of them.
                if (!ToolbarItems.Contains(tbiInspect))
                {
                    ToolbarItems.Add(tbiInspect);
                    ToolbarItems.Add(tbiRemoveToSite);
                    ToolbarItems.Add(tbiRemoveToSpare);
                }
            }
        }
    }
}
