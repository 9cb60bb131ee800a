using GarroVia.Core.Models;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Extensions;
using GarroVia.Core.Services;
using GarroVia.Core.ViewModels;
using SkiaSharp.Views.Forms;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskView : ContentPage
    {
        public TaskView()
        {
            InitializeComponent();
        }

        private static DataTemplate CreateProcessLogTemplate()
        {
            // The factory runs once per realized row, so each entry gets its own labels; sharing
            // label instances across rows would move them between layouts.
            return new DataTemplate(() =>
            {
                var createdDateLabel = new Label();
                // nameof keeps these bindings in step with renamed ProcessLog properties, unlike
                // the string paths below.
                createdDateLabel.SetBinding(Label.TextProperty, nameof(ProcessLog.CreatedDate));

                var outcomeLabel = new Label();
                outcomeLabel.SetBinding(Label.TextProperty, nameof(ProcessLog.TaskOutcomeValue));

                var actionedByLabel = new Label();
                // Dotted path binds through the nested user object; if ActionedBy is null the
                // label stays empty rather than throwing.
                actionedByLabel.SetBinding(Label.TextProperty, "ActionedBy.DisplayName");

                var assignedToLabel = new Label();
                assignedToLabel.SetBinding(Label.TextProperty, "AssignedToUser.DisplayName");

                var commentLabel = new Label();
                commentLabel.SetBinding(Label.TextProperty, nameof(ProcessLog.Comment));

                // Children order sets the on-screen order: date, outcome, actor, assignee,
                // comment.
                return new StackLayout
                {
                    Children =
                    {
                        createdDateLabel,
                        outcomeLabel,
                        actionedByLabel,
                        assignedToLabel,
                        commentLabel
                    }
                };
            });
        }
    }
}
