/*
 * Drives the app through a scripted Terminal of text commands ("tab", "tap", "type", "pick",
 * "select", "scroll"), then checks the rendered screen text, the navigation stacks and the
 * server-side rows in AppSession.Store. Most tests sign in, create a task through Add, and then
 * act on the task page that opens after the save. Photo and Report are written once into the
 * session folder, and their paths are given as answers wherever the app asks for a camera shot or
 * an attachment. Steps that must fail run through Offline. Tests that seed extra rows into the
 * shared store remove them in a finally block.
 */
using GarroVia.Core.ViewModels;
using GarroVia.Host;
using GarroVia.Services;
using GarroVia.Core.ViewModels.Base;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GarroVia.Tests
{
    /// <summary>
    /// Every test shares AppSession's store and folder, so each task gets a unique title and is
    /// found by that title, never by its position in a list.
    /// </summary>
    public class TaskTests
    {
        /// <summary>
        /// Created when the class is first used, from the bytes of the embedded base64 literal; the
        /// returned path is typed as the answer to "tap camera".
        /// </summary>
        static readonly string Photo = Write("photo.png", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
        /// <summary>
        /// Its bytes are later compared with the downloaded copy, so the download must reproduce
        /// this content exactly.
        /// </summary>
        static readonly string Report = Write("report.txt", System.Text.Encoding.UTF8.GetBytes("tread report 42"));

        /// <summary>
        /// Overwrites any file of that name in the session folder and returns the full path, which
        /// is what the file pickers expect as input.
        /// </summary>
        static string Write(string name, byte[] bytes)
        {
            var path = Path.Combine(AppSession.Folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>Adds a task through the Tasks tab's + (the new task opens); returns its title.</summary>
        static string Add(Terminal t, string assignee, params string[] more)
        {
            // Uses the first eight hex characters of a new GUID, giving titles such as "Task
            // 3f9a0c1b", so titles stay distinct across tests that share one store.
            var title = "Task " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The extra commands run after Title and Assigned To are filled and before the final
            // save, so callers can set priority or attach a tyre, a vehicle and files on the same
            // form.
            t.Run(new[] { "tab Tasks", "tap +", $"type Title {title}", $"pick \"Assigned To\" {assignee}" }.Concat(more).Append("tap save").ToArray());
            // After a successful save the add form is replaced by the task's own page; this assert
            // catches a save that stayed on the form.
            Assert.IsType<TaskViewModel>(t.CurrentPage.BindingContext);
            return title;
        }

        /// <summary>
        /// Last() picks the newest row if a title repeats, and throws if there is no row with that
        /// title.
        /// </summary>
        static Api.TaskItem Latest(string title) => AppSession.Store.Tasks.Last(x => x.Title == title);

        /// <summary>Drops the file uploaded last from the server's store, so that deleting it fails.</summary>
        static void DropLastFile() => AppSession.Store.Files.RemoveAt(AppSession.Store.Files.Count - 1);

        [Fact]
        public void OpenATaskFromTheTasksTab()
        {
            var t = AppSession.SignedIn();
            // The report is attached on the add form, so the opened task should list it.
            var title = Add(t, "Anele Dlamini", "pick Priority High", "tap Attachments", Report);

            // Leaves the task page and reopens the task from the list by its title, so the list
            // route is tested rather than the page that Add opened.
            t.Run("back", $"select lvlTasks {title}");

            var screen = t.Show();
            // Output is normalised to "\n" so that multi-line label and value pairs match whatever
            // Environment.NewLine is.
            foreach (var text in new[] { title, "Not Started", "Assigned To:\nAnele Dlamini", "High", "Due Date:", "report.txt", "Outcome - | Created" })
                Assert.Contains(text, screen.Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void ClaimWithANoteRefreshAndRemove()
        {
            var t = AppSession.SignedIn();
            var title = Add(t, "Thabo Mokoena");

            // "tap user" claims the task, the next line answers the claim prompt with a note, and
            // refresh reloads the history from the server.
            var output = t.Run("tap user", "On my way", "tap refresh");

            Assert.Contains("[prompt] Claim Task", output);
            // The signed-in user appears as both actor and assignee, so the claim moved the task
            // away from the person it was added for.
            Assert.Contains("Outcome - | Claim | Actioned By - | Anele Dlamini | Assigned To - | Anele Dlamini | Note - | On my way", t.Show());
            // Checked in the store as well as on screen, to show that the claim reached the
            // server.
            Assert.Equal("6f1c2b3a-8d4e-4f5a-9b6c-7d8e9f0a1b2c", Latest(title).AssignedToId);
            // "ok" answers the delete confirmation.
            t.Run("tap delete", "ok");
            Assert.DoesNotContain(AppSession.Store.Tasks, x => x.Title == title);
            // Deleting returns to the main tabs and pops the task page, which leaves one page on
            // the stack.
            Assert.IsType<MainViewModel>(t.CurrentPage.Parent.BindingContext);
            Assert.Single(t.App.MainPage.Navigation.NavigationStack);
        }

        [Fact]
        public void ForwardNeedsAnAssigneeThenReopensWithTheNewState()
        {
            var t = AppSession.SignedIn();
            var title = Add(t, "Anele Dlamini");

            // The first save is tried before any assignee is picked; the empty answer dismisses
            // the validation alert.
            var output = t.Run("tap edit", "Forward to another person", "tap save", "");
            Assert.Contains("Assigned To Required", output);
            // The same save is retried once an assignee, a priority and a note are set.
            t.Run("pick \"Assigned To\" Thabo Mokoena", "pick Priority Low", "type Over to you", "tap save");

            var screen = t.Show();
            Assert.Contains("Reassigned", screen);
            Assert.Contains("Outcome - | Reassign | Actioned By - | Anele Dlamini | Assigned To - | Thabo Mokoena | Note - | Over to you", screen);
            // Priority and assignee are read back from the store as one tuple, so a failing assert
            // shows both values.
            Assert.Equal((Api.Priority.Low, "2a7d4c1e-3b5f-4e6a-8c9d-0e1f2a3b4c5d"), (Latest(title).Priority, Latest(title).AssignedToId));
            // Two pages: the reopened task takes the place of the edit page instead of stacking on
            // top of it.
            Assert.Equal(2, t.App.MainPage.Navigation.NavigationStack.Count);
        }

        [Fact]
        public void CompletingThroughEditTaskReopensItWithItsOutcome()
        {
            var t = AppSession.SignedIn();
            Add(t, "Anele Dlamini");

            // A photo is added through the camera during completion, before the note and the save.
            t.Run("tap edit", "Complete", "tap camera", Photo, "type Noted", "tap save");

            var screen = t.Show();
            // Show prints a label and its value on separate lines, hence the NewLine between them.
            Assert.Contains("Status:" + Environment.NewLine + "Completed", screen);
            Assert.Contains($"Outcome - | Complete | Actioned By - | Anele Dlamini | Assigned To - | Anele Dlamini | Note - | Noted", screen);
            // One image row: the photo taken while completing stays attached to the reopened task.
            Assert.Contains("Images" + Environment.NewLine + "list: 1 row", screen);
        }

        [Fact]
        public void AddATaskWithTyreVehicleAndFiles()
        {
            var t = AppSession.SignedIn();
            // The report is attached twice, then "select attachmentsCV 2" plus "ok" confirms
            // removal of the second copy, leaving one report and one photo.
            var title = Add(t, "Thabo Mokoena", "tap Attach Tyre", "select lvTyres MCH1005", "tap Attach Vehicle", "select lvVehicles Volvo FH16",
                "tap camera", Photo, "tap Attachments", Report, "tap Attachments", Report, "select attachmentsCV 2", "ok");

            var task = Latest(title);
            Assert.Contains("MCH1005", t.Show());
            // Null links become 0, so a missing link fails with a value instead of null; 11 and 1
            // are the stored ids of the picked tyre and vehicle.
            Assert.Equal((11, 1), (task.TyreId ?? 0, task.VehicleId ?? 0));
            // Files belong to the task through LocationId == ProcessId; sorting the names makes
            // the check independent of upload order, and it also proves the removed duplicate is
            // gone from the server.
            Assert.Equal(new[] { "photo.png", "report.txt" }, AppSession.Store.Files.Where(f => f.LocationId == task.ProcessId).Select(f => f.Name).OrderBy(n => n));
        }

        [Fact]
        public void AddingATaskNeedsATitleAndAnAssignee()
        {
            var t = AppSession.SignedIn();
            // The count is taken before the attempts so the test can show that neither failed save
            // created a row.
            var tasks = AppSession.Store.Tasks.Count;

            // Each empty answer dismisses one alert: the first save has neither a title nor an
            // assignee, and the second is missing only the assignee.
            var output = t.Run("tab Tasks", "tap +", "tap save", "", "type Title Something", "tap save", "");

            Assert.Contains("Missing Field: Title Required", output);
            Assert.Contains("Missing Field: Assigned To Required", output);
            Assert.Equal(tasks, AppSession.Store.Tasks.Count);
        }

        [Fact]
        public void SaveAnImageAndDownloadAnAttachment()
        {
            var t = AppSession.SignedIn();
            Add(t, "Anele Dlamini", "tap camera", Photo, "tap Attachments", Report);
            // Saved images and downloaded attachments are expected to land in this subfolder of
            // the session folder.
            var downloads = Path.Combine(AppSession.Folder, "downloads");

            // Opens the first image and saves it, then goes back to the task and selects the first
            // attachment, which downloads it.
            t.Run("select Images 1", "tap save", "back", "select Attachments 1");

            // Byte-for-byte equality with the source files shows that the upload and download kept
            // the content unchanged.
            Assert.Equal(File.ReadAllBytes(Photo), File.ReadAllBytes(Path.Combine(downloads, "photo.png")));
            Assert.Equal(File.ReadAllBytes(Report), File.ReadAllBytes(Path.Combine(downloads, "report.txt")));
        }

        [Fact]
        public void APushWithATaskIdOpensTheTaskAndOneBeforeSignInWaitsForMain()
        {
            var t = AppSession.SignedIn();
            var title = Add(t, "Anele Dlamini");
            // The push carries the task's ProcessId, not its numeric Id.
            var process = Latest(title).ProcessId;

            // After Restart the push opens the task directly, without a sign-in step.
            t = AppSession.Restart();
            t.Run($"push TaskId {process}");
            Assert.Contains(title, t.Show());

            // With the app started at sign-in, the pushed id is parked on the navigation service;
            // signing in opens the task and clears it to null.
            t = AppSession.Start();
            t.Run($"push TaskId {process}");
            Assert.Equal(process, ViewModelLocator.Resolve<INavigationService>().ProcessIdPushed);
            t.Run("type \"User name\" admin", "type Password admin123", "tap Sign in");
            Assert.Contains(title, t.Show());
            Assert.Null(ViewModelLocator.Resolve<INavigationService>().ProcessIdPushed);
        }

        [Fact]
        public void AFileTheServerCannotDeleteStaysListedAndTheMessageShows()
        {
            var t = AppSession.SignedIn();
            // The attachment is added on an unsaved add form; dropping the uploaded file from the
            // store makes the server's delete fail.
            t.Run("tab Tasks", "tap +", "tap Attachments", Report);
            DropLastFile();

            // "ok" confirms the removal and the empty answer dismisses the error alert.
            var output = t.Run("select attachmentsCV 1", "ok", "");
            Assert.Contains("[alert] Could not remove Attachment: File not found.", output);
            // The failed delete must leave the row in place.
            Assert.Contains("list attachmentsCV: 1 row", t.Show());

            Add(t, "Anele Dlamini");
            // The same check on the images list of an existing task, reached through Save and Keep
            // on the edit menu.
            t.Run("tap edit", "Save and Keep", "tap camera", Photo);
            DropLastFile();
            output = t.Run("select imagesCV 1", "ok", "");
            Assert.Contains("[alert] Could not remove Image: File not found.", output);
            Assert.Contains("list imagesCV: 1 row", t.Show());
        }

        [Fact]
        public void ASaveTriedAgainAfterAFailureSendsEachNewFileOnce()
        {
            var t = AppSession.SignedIn();
            Add(t, "Anele Dlamini");
            t.Run("tap edit", "Save and Keep", "tap camera", Photo);

            // The first save runs offline and fails; the empty answer dismisses the alert while
            // the photo stays pending.
            Assert.Contains("[alert] Could not update task", t.Offline("tap save", ""));
            t.Run("tap save");

            // Exactly one image after the retry, so the photo was not uploaded a second time.
            Assert.Contains("Images" + Environment.NewLine + "list: 1 row", t.Show());
        }

        [Fact]
        public void ANextPageThatFailedIsLoadedOnTheNextScroll()
        {
            // Seeds 31 rows (Ids 9501 to 9531, titles "Paged 01" to "Paged 31"), one more than the
            // 30 rows of the first page, so a second page is needed.
            var admin = AppSession.AdminId;
            var rows = Enumerable.Range(1, 31).Select(i => new Api.TaskItem { Id = 9500 + i, ProcessId = Guid.NewGuid(), Title = $"Paged {i:00}",
                AssignedToId = admin, CreatedBy = admin, CreatedDate = AppSession.Store.DataDate }).ToList();
            AppSession.Store.Tasks.AddRange(rows);
            try
            {
                var t = AppSession.SignedIn();
                // The search narrows the list to the seeded rows, so the row counts below involve
                // only them.
                t.Run("tab Tasks", "type Search Paged", "enter Search");
                Assert.Contains("list lvlTasks: 30 rows", t.Show());

                // The first scroll runs offline, so the next-page request fails.
                t.Offline("scroll lvlTasks", "");
                t.Run("scroll lvlTasks");

                // 30 + 1: the failed page must be requested again rather than treated as the end
                // of the list.
                Assert.Contains("list lvlTasks: 31 rows", t.Show());
            }
            finally { AppSession.Store.Tasks.RemoveAll(rows.Contains); }
        }
    }
}
