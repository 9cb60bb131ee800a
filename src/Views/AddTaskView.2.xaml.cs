using System;
using System.Net;
using FFImageLoading.Forms;
using GarroVia.Core.Controls;
using GarroVia.Core.Controls.Buttons;
using GarroVia.Core.Events;
using GarroVia.Core.Resources;
using GarroVia.Core.ViewModels;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarroVia.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTaskView : MenuContainerPage
    {
        public AddTaskView(MessagingEvent task)
        {
            // Subscriptions are registered before the binding context is created, so messages the
            // view model sends while it is being constructed are already handled here.
            MessagingCenter.Subscribe<AddTaskViewModel>(this, MessageKeys.Exit, (AddTaskViewModel mod) =>
            {
                this.GoBack();
            });
            MessagingCenter.Subscribe<AddTaskViewModel>(this, MessageKeys.GoToTask, (AddTaskViewModel mod) =>
            {
                // sends a message to close this view and send us back that the process has been completed
                this.GoBack(() => MessagingCenter.Send(mod, MessageKeys.TasksUpdated));
            });
            // The assignee picker is filled here. Its entries are appended on every
            // ParticipantOffice message, and only the NewForm message clears them.
            MessagingCenter.Subscribe<AddTaskViewModel, string>(this, MessageKeys.ParticipantOffice, (vmodel, x) =>
            {
                var headOfOffice = vmodel.HeadOffice;
                var coOffice = vmodel.OfficeCoParticipant;
                // When the view model already holds an assignee, the existing entries are reused
                // and only the selection is restored. Only indexes 0 to 2 are mapped; any other
                // index leaves the selection unchanged.
                if (!string.IsNullOrEmpty(vmodel.AssignedTo))
                {
                    switch(vmodel.AssignedToIndex)
                    {
                        case 0:
                            ddAsignedTo.SelectedIndex = 0;
                            break;
                        case 1:
                            ddAsignedTo.SelectedIndex = 1;
                            break;
                        case 2:
                            ddAsignedTo.SelectedIndex = 2;
                            break;

                    }
                }
                else {

                    // Options are added in a fixed order: head of office, co-participant, then
                    // supporting corporal. A blank head-of-office or co-participant name is
                    // skipped, so an index can point to a different option than its number
                    // suggests. For example, with no head of office, index 0 is the
                    // co-participant.
                    if (!string.IsNullOrWhiteSpace(headOfOffice))
                    {
                        ddAsignedTo.Items.Add(headOfOffice);
                        // An assignee on the incoming task takes precedence over the view model
                        // index. It is selected by text, so the selection only applies once a
                        // matching entry has been added.
                        if(task != null && !string.IsNullOrEmpty(task.AssignedTo))
                        {
                            ddAsignedTo.SelectedItem = task.AssignedTo;
                        }else if (vmodel.AssignedToIndex == 0)
                        {
                            ddAsignedTo.SelectedIndex = 0;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(coOffice))
                    {
                        ddAsignedTo.Items.Add(coOffice);
                        if (task != null && !string.IsNullOrEmpty(task.AssignedTo))
                        {
                            ddAsignedTo.SelectedItem = task.AssignedTo;
                        }
                        else if (vmodel.AssignedToIndex == 1)
                        {
                            ddAsignedTo.SelectedIndex = 1;
                        }
                    }

                    // The supporting corporal option is always offered, even when neither office
                    // name is present.
                    ddAsignedTo.Items.Add("Supporting Corporal");
                    if (task != null && !string.IsNullOrEmpty(task.AssignedTo))
                    {
                        ddAsignedTo.SelectedItem = task.AssignedTo;
                    }
                    else if (vmodel.AssignedToIndex == 2)
                    {
                        ddAsignedTo.SelectedIndex = 2;
                    }


                }
                
            });
            // The same key is subscribed with two payload types. A message with a string payload
            // and one with a WebException payload each reach their own overload.
            MessagingCenter.Subscribe<AddTaskViewModel, string>(this, MessageKeys.NetworkError, this.DisplayErrorAlert);
            MessagingCenter.Subscribe<AddTaskViewModel, WebException>(this, MessageKeys.NetworkError, this.DisplayErrorAlert);
            MessagingCenter.Subscribe<AddTaskViewModel, CadetTaskLite>(this, MessageKeys.NewFormUI, this.DisplayNewTaskUI);

            // A new form empties the assignee picker so the next ParticipantOffice message does
            // not add duplicate entries.
            MessagingCenter.Subscribe<AddTaskViewModel, CadetTaskLite>(this, MessageKeys.NewForm, (_, t) =>
            {
                this.ddAsignedTo.Items.Clear();

            });
            // The view model is created before the XAML is initialised, so bindings resolve
            // against it on first load.
            this.BindingContext = new AddTaskViewModel(task);
            this.__InitComponentRuntime();
            // Item templates are set after component initialisation because imagesCV and
            // attachmentsCV exist only once the XAML is loaded.
            this.imagesCV.ItemTemplate = CreateImageTemplate();
            this.attachmentsCV.ItemTemplate = CreateAttachmentTemplate();
        }

        private static DataTemplate CreateImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Each image item is expected to expose Url; attachment items are expected to
                // expose FileName.
                image.SetBinding(CachedImage.SourceProperty, "Url");

                return new ContentView
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    Content = new Frame
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(5),
                        BackgroundColor = Color.FromHex("#F0F0F0"),
                        CornerRadius = 5,
                        HeightRequest = 80,
                        WidthRequest = 80,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        Content = image
                    }
                };
            });
        }

        private static DataTemplate CreateAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var icon = new Label
                {
                    FontFamily = "FA-S",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "\uF15B"
                };

                var fileName = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    MaxLines = 2
                };
                fileName.SetBinding(Label.TextProperty, "FileName");

                var stack = new StackLayout
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    Orientation = StackOrientation.Vertical
                };
                stack.Children.Add(icon);
                stack.Children.Add(fileName);

                return new ContentView
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    Content = new Frame
                    {
                        Padding = new Thickness(5),
                        BackgroundColor = Color.FromHex("#F0F0F0"),
                        CornerRadius = 5,
                        HeightRequest = 80,
                        WidthRequest = 80,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        Content = stack
                    }
                };
            });
        }

        private void DisplayErrorAlert(AddTaskViewModel viewModel, string error)
        {
            this.DisplayErrorAlert();
        }

        private void DisplayErrorAlert(AddTaskViewModel viewModel, WebException exception)
        {
            this.DisplayErrorAlert();
        }

        /// <summary>
        /// A positive Id means an existing task was being edited. Zero or a negative value is
        /// reported as a failed creation.
        /// </summary>
        private void DisplayErrorAlert()
        {
            int taskId = ((AddTaskViewModel)this.BindingContext).Id;
            if (taskId > 0)
            {
                this.DisplayAlert(Text.Error, string.Format(Text.Unable_to_modify_task_text, taskId), Text.Ok);
            }
            else
            {
                this.DisplayAlert(Text.Error, Text.Unable_to_create_new_task, Text.Ok);
            }

            // TasksUpdated is sent even after a failed save, so listeners refresh either way.
            MessagingCenter.Send(((AddTaskViewModel)this.BindingContext), MessageKeys.TasksUpdated);
        }

        /// <summary>
        /// After a successful creation the form becomes read-only, the image and attachment tiles
        /// are hidden, and the left button closes the view and then sends Exit.
        /// </summary>
        private void DisplayNewTaskUI(AddTaskViewModel viewModel, CadetTaskLite eventMessage)
        {
            // Any exception thrown while updating the UI or sending the message is swallowed. The
            // remaining steps are skipped without notice.
            try
            {
                // DisplayAlert is not awaited, so the following steps run while the alert is still
                // showing.
                this.DisplayAlert(Text.Created, string.Format(Text.Task_Created_with_num_text, eventMessage.Id), Text.Ok);
                this.DisableAllFields();
                this.imagesCV.IsVisible = false;
                this.attachmentsCV.IsVisible = false;

                this.rootElement.LeftButton = SlideOverKitHelpers.GetXLButton(() => { this.GoBack(() => MessagingCenter.Send(viewModel, MessageKeys.Exit)); });
                MessagingCenter.Send(((AddTaskViewModel)this.BindingContext), MessageKeys.CadetTaskCreated, eventMessage);
            }
            catch (Exception)
            {

            }
        }
    }
}
