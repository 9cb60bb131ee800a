using System;
using System.ComponentModel;
using GarroVia.Core.Container;
using GarroVia.Core.Models.SQLite;
using GarroVia.Core.ViewModels;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionView : SlideOverKit.MenuContainerPage
    {
        public InspectionView()
        {
            InitializeComponent();

            // The handler is only attached when the XAML set an InspectionViewModel as
            // BindingContext; if it didn't, no data is loaded.
            if (BindingContext is InspectionViewModel vm)
            {
                vm.PropertyChanged += VmOnPropertyChanged;
                // The returned task is discarded, so the constructor never waits and load failures
                // are not observed here; the grouping happens later in VmOnPropertyChanged once
                // Completed is raised.
                _ = vm.GetDataAsync();
            }
        }

        /// <summary>
        /// This method subscribes to the completion event of the data load thread.
        /// This then unwraps the OEM items list, iterates the observation task items (Tyres, Sites and Observation items)
        /// and groups the answered questions where applicable into the collections on the other ListViews.
        /// </summary>
        /// <param name="sender">The ViewModel which is the subject of the event.</param>
        /// <param name="e">The event handled.</param>
        private void VmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property change is ignored, so the grouping only happens on the Completed
            // notification. If Completed is raised twice, every grouping is added again.
            if (sender is not InspectionViewModel viewModel || e.PropertyName != nameof(viewModel.Completed))
                return;

            foreach (var oemItem in viewModel.OemItems)
            {
                foreach (var task in oemItem.Tasks)
                {
                    if (task is QuestionGroupTask {SubType: ObservationTaskType.Tyre} gTask)
                    {
                        // A blank Answers value gives a null grouping. Otherwise Answers must hold
                        // a Guid, or Guid.Parse throws inside the event handler.
                        var answeredQuestions = string.IsNullOrWhiteSpace(gTask.Answers)
                            ? null
                            : viewModel.DataService.CurrentJob.Tyres.GetById(Guid.Parse(gTask.Answers));

                        viewModel.AddGrouping(nameof(viewModel.Tyres), gTask.Title, answeredQuestions);
                    }

                    if (task is QuestionGroupTask {SubType: ObservationTaskType.Site} gsTask)
                    {
                        var answeredQuestions = string.IsNullOrWhiteSpace(gsTask.Answers)
                            ? null
                            : viewModel.DataService.CurrentJob.Sites.GetById(Guid.Parse(gsTask.Answers));
                        
                        viewModel.AddGrouping(nameof(viewModel.Sites), gsTask.Title, answeredQuestions);
                    }

                    // A null SubType marks a general observation group. Here the answers are
                    // parsed from the task itself and not looked up on the job.
                    if (task is QuestionGroupTask {SubType: null} ogTask)
                    {
                        viewModel.AddGrouping(nameof(viewModel.ObservationTasks), ogTask.Title,
                            ogTask.GetParsedAnswers());
                    }

                    // Spare tasks without a SubType are never added to the Spares list.
                    if (task is SpareTask {SubType: not null} stTask)
                    {
                        viewModel.AddGrouping(nameof(viewModel.Spares), stTask.Title, stTask.Items);
                    }
                }
            }
        }
    }
}
