/*
 * A slide-out menu view built from compiled XAML, with two click handlers that clear the
 * ddAsignedTo and ddRequestor selections by setting their SelectedIndex to -1.
 */
using GarroVia.Core.Models;
using SlideOverKit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksFilterView : SlideMenuView
    {
        public TasksFilterView()
        {
            // Builds the XAML-declared controls, including ddAsignedTo and ddRequestor, which the
            // click handlers use.
            InitializeComponent();
        }

        void BtnClearAssignedTo_Clicked(System.Object sender, System.EventArgs e)
        {
            ddAsignedTo.SelectedIndex = -1;
        }

        void BtnClearRequestor_Clicked(System.Object sender, System.EventArgs e)
        {
            ddRequestor.SelectedIndex = -1;
        }
    }
}
