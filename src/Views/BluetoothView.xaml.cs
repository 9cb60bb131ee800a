/*
 * Code-behind for a page whose device list never keeps a selection.
 */
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class BluetoothView : ContentPage
  {
    public BluetoothView() => InitializeComponent();

    private void lvDevices_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
    {
      // Clearing the selection removes the highlight, and lets tapping the same row fire
      // ItemSelected again.
      this.lvDevices.SelectedItem = null;
    }
  }
}
