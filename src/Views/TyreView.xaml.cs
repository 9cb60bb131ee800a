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
        /// Each item is created once per page, so Contains and Remove find the same instance every
        /// time it is shown or hidden.
        /// </summary>
        ToolbarItem moveToSiteToolbarItem = new ToolbarItem { Text = "Move to Site", Order = ToolbarItemOrder.Secondary },
                    moveToSpareToolbarItem = new ToolbarItem { Text = "Move to Spare", Order = ToolbarItemOrder.Secondary },
                    inspectToolbarItem = new ToolbarItem { Text = "Inspect", Order = ToolbarItemOrder.Secondary };
        public TyreView()
        {
            InitializeComponent();
            // BindingContext is only read after InitializeComponent. If it is not a TyreViewModel,
            // vm is null and the next line throws.
            var vm = (BindingContext as TyreViewModel);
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
        /// Items show only after the view model raises a change for CanInspect or CanMove. The
        /// starting values are never read here. The Contains checks keep each item in the toolbar
        /// at most once, even when the same value is raised again.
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
            // Both move actions follow CanMove together. Neither is shown without the other.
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

        private void IconButton_Clicked(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is the observation of its row, not the page's
            // view model.
            var vm = (TyreObservation)((Button)sender).BindingContext;
            (BindingContext as TyreViewModel).OnSelectObservation?.Execute(vm);
        }
    }
}
