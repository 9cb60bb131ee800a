using GarroVia.Core.ViewModels;
using Plugin.Media.Abstractions;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionView : MenuContainerPage
    {
		public InspectionView(InspectionViewModel viewModel)
        {

			// Set before InitializeComponent so bindings created while the XAML loads resolve
			// against the view model from the start.
			this.BindingContext = viewModel;
			InitializeComponent();

        }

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
				// Row 1 puts the type under the name, which stays in the default row 0.
				Grid.SetRow(siteTypeLabel, 1);
				// Binds through SiteType to its Name; a null SiteType leaves the label empty.
				siteTypeLabel.SetBinding(Label.TextProperty, "SiteType.Name");
				grid.Children.Add(siteTypeLabel);

				return new ViewCell { View = grid };
			});
		}
    }
}
