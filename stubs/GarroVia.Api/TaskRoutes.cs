// Stands in for the app's backend: tasks and their history, attachments, users, push tokens and the contact form.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.StaticFiles;

namespace GarroVia.Api;

public static partial class ApiServer
{
    static void MapTasks(RouteGroupBuilder api, Store s)
    {
        #region Tasks
        void Log(TaskItem t, User me, TaskOutcome? o, string comment) => s.ProcessLogs.Add(new ProcessLog
        {
            Id = s.NextId(), ProcessId = t.ProcessId, TaskId = t.Id, CreatedDate = DateTime.UtcNow, CreatedBy = me.Id, AssignedToId = t.AssignedToId, TaskOutcome = o, Comment = comment
        });
        // Each change adds the next task item of the process; the latest one is the task as it stands.
        IResult Advance(int id, User me, TaskOutcome outcome, string note, Func<TaskItem, string> edit)
        {
            if (Store.Get(s.Tasks, id) is not TaskItem old) return Fail("Task not found.");
            if (s.LatestTask(old.ProcessId) != old) return Fail("This task has changed since it was opened. Please refresh.");
            if (!old.IsActive) return Fail("This task is already closed.");
            var n = old.Copy();
            (n.Id, n.UpdatedBy, n.UpdatedDate) = (s.NextId(), me.Id, DateTime.UtcNow);
            if (edit(n) is string err) return Fail(err);
            n.TaskStatus = outcome switch { TaskOutcome.Complete => TaskState.Completed, TaskOutcome.Cancel => TaskState.Cancelled, TaskOutcome.Reassign => TaskState.Reassigned, _ => TaskState.InProgress };
            n.IsActive = outcome is not (TaskOutcome.Complete or TaskOutcome.Cancel);
            s.Tasks.Add(n);
            Log(n, me, outcome, note);
            return Ok(s.TaskDto(n), $"Task saved: {Store.Words(outcome.ToString())}");
        }

        api.MapPost("/tasks/search", async (HttpRequest r) =>
        {
            var q = await Body(r);
            IEnumerable<TaskItem> l = s.Tasks;
            if (q.GetBool("Latest") != false) l = l.GroupBy(t => t.ProcessId).Select(g => g.MaxBy(t => t.Id));
            bool? active = q.GetBool("Active"), assigned = q.GetBool("Assigned"); string to = q.Str("AssignedTo"), by = q.Str("StartedBy");
            var priority = q.GetEnum<Priority>("Priority"); var status = q.GetEnum<TaskState>("TaskStatus"); var process = q.GetGuid("ProcessId"); var tyres = q.Ints("TyreIds");
            var words = q.Str("Search")?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? [];
            var any = q.GetInt("SearchOperator") == 1;
            bool Word(TaskItem t, string w) => Has(t.Title, w) || Has(t.Notes, w);
            l = l.Where(t => (active == null || t.IsActive == active) && (assigned == null || (t.AssignedToId != null) == assigned)
                && (to == null || string.Equals(t.AssignedToId, to, StringComparison.OrdinalIgnoreCase)) && (by == null || string.Equals(s.ProcessCreator(t.ProcessId), by, StringComparison.OrdinalIgnoreCase))
                && (priority == null || t.Priority == priority) && (status == null || t.TaskStatus == status) && (process == null || t.ProcessId == process)
                && (tyres is not { Count: > 0 } || tyres.Contains(t.TyreId ?? 0))
                && (words.Length == 0 || (any ? words.Any(w => Word(t, w)) : words.All(w => Word(t, w)))));
            return Ok(Page(l.OrderByDescending(t => t.Id).Select(s.TaskDto), q.GetInt("Page"), q.GetInt("PageSize")));
        });
        api.MapPost("/tasks", async (HttpContext c) =>
        {
            var q = await Body(c.Request); var me = Me(c);
            var title = q.Str("Title"); var to = q.Str("AssignedToId"); var pid = q.GetGuid("SuggestedProcessId") ?? Guid.NewGuid();
            if (title == null) return Fail("A title is required.");
            if (to != null && s.UserById(to) == null) return Fail("The assigned user does not exist.");
            if (q.GetInt("TyreId") is int tid && Store.Get(s.Tyres, tid) == null) return Fail("Tyre not found.");
            if (q.GetInt("VehicleId") is int vid && Store.Get(s.Vehicles, vid) == null) return Fail("Vehicle not found.");
            if (s.Tasks.Any(t => t.ProcessId == pid)) return Fail("A task already exists for this process.");
            var now = DateTime.UtcNow;
            var n = new TaskItem
            {
                Id = s.NextId(), ProcessId = pid, Title = title, Notes = q.GetText("Notes"), Priority = q.GetEnum<Priority>("Priority") ?? Priority.Normal, StartDate = q.GetDate("StartDate") ?? now,
                DueDate = q.GetDate("DueDate"), AssignedToId = s.UserById(to)?.Id, CreatedBy = me.Id, CreatedDate = now, TyreId = q.GetInt("TyreId"), VehicleId = q.GetInt("VehicleId"),
                TyreObservationId = q.GetInt("TyreObservationId"), AttachmentsJSON = q.GetText("AttachmentsJSON"), TaskStatus = TaskState.NotStarted
            };
            s.Tasks.Add(n);
            Log(n, me, null, n.Notes);
            return Ok(s.TaskDto(n), "Task created");
        });
        api.MapPut("/tasks/{id:int}", async (HttpContext c, int id) =>
        {
            var q = await Body(c.Request); var me = Me(c);
            var outcome = q.GetEnum<TaskOutcome>("TaskOutcome") ?? TaskOutcome.SaveAndKeep;
            return Advance(id, me, outcome, q.GetText("Notes"), n =>
            {
                if (outcome == TaskOutcome.Reassign)
                {
                    if (s.UserById(q.Str("AssignedToId")) is not User to) return "Choose who to forward the task to.";
                    n.AssignedToId = to.Id;
                }
                if (outcome == TaskOutcome.Claim) n.AssignedToId = me.Id;
                (n.Title, n.Notes, n.Priority) = (q.Str("Title") ?? n.Title, q.GetText("Notes") ?? n.Notes, q.GetEnum<Priority>("Priority") ?? n.Priority);
                (n.StartDate, n.DueDate, n.AttachmentsJSON) = (q.GetDate("StartDate") ?? n.StartDate, q.GetDate("DueDate") ?? n.DueDate, q.GetText("AttachmentsJSON") ?? n.AttachmentsJSON);
                return null;
            });
        });
        api.MapPut("/tasks/{id:int}/claim", async (HttpContext c, int id) =>
        {
            var q = await Body(c.Request); var me = Me(c);
            return Advance(id, me, TaskOutcome.Claim, q.GetText("Note"), n =>
            {
                if (n.AssignedToId == me.Id) return "This task is already yours.";
                n.AssignedToId = me.Id;
                return null;
            });
        });
        api.MapPut("/tasks/{id:int}/claim/{userId}", async (HttpContext c, int id, string userId) =>
        {
            var q = await Body(c.Request);
            return Advance(id, Me(c), TaskOutcome.Reassign, q.GetText("Note") ?? q.GetText("Notes"), n =>
            {
                if (s.UserById(userId) is not User u) return "User not found.";
                n.AssignedToId = u.Id;
                return null;
            });
        });
        api.MapGet("/tasks/{id:int}", (int id) => Store.Get(s.Tasks, id) is TaskItem t ? Ok(s.TaskBundle(t)) : Fail("Task not found."));
        api.MapGet("/tasks/process/{pid:guid}/task", (Guid pid) => s.LatestTask(pid) is TaskItem t ? Ok(s.TaskBundle(t)) : Fail("Task not found."));
        api.MapDelete("/tasks/{id:int}", (int id) =>
        {
            if (Store.Get(s.Tasks, id) is not TaskItem t) return Fail("Task not found.");
            s.Tasks.RemoveAll(x => x.ProcessId == t.ProcessId);
            s.ProcessLogs.RemoveAll(x => x.ProcessId == t.ProcessId);
            return Ok(s.TaskDto(t), "Task deleted");
        });
        api.MapGet("/processlogs/process/{pid:guid}", (Guid pid) => s.LatestTask(pid) == null ? Fail("Task not found.")
            : Ok(s.ProcessLogs.Where(x => x.ProcessId == pid).OrderBy(x => x.CreatedDate).ThenBy(x => x.Id)));
        #endregion

        #region Attachments
        StoredFile Stored(Guid? loc, string name) => s.Files.FirstOrDefault(f => f.LocationId == loc && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        api.MapPost("/attachments/file", async (HttpRequest r, Guid? locationId) =>
        {
            if (locationId == null) return Fail("locationId is required.");
            var fs = r.HasFormContentType ? (await r.ReadFormAsync()).Files : null;
            var f = fs?["file"] ?? fs?.FirstOrDefault();
            if (f == null) return Fail("No file was sent.");
            var name = Regex.Replace(Path.GetFileName(f.FileName ?? "") is { Length: > 0 } n ? n : "file", @"[^\w.\-]", "_");
            var (stem, ext) = (Path.GetFileNameWithoutExtension(name), Path.GetExtension(name));
            for (var i = 1; Stored(locationId, name) != null; i++) name = $"{stem}_{i}{ext}";
            using var ms = new MemoryStream();
            await f.CopyToAsync(ms);
            s.Files.Add(new StoredFile { LocationId = locationId.Value, Name = name, Content = ms.ToArray() });
            return Ok(name, "File uploaded");
        });
        api.MapGet("/attachments/file", (Guid? locationId, string fileName) => Stored(locationId, fileName) is StoredFile f
            ? Results.File(f.Content, new FileExtensionContentTypeProvider().TryGetContentType(f.Name, out var type) ? type : "application/octet-stream", f.Name)
            : Bad("File not found.", 404));
        api.MapDelete("/attachments/file", (Guid? locationId, string fileName) =>
            s.Files.Remove(Stored(locationId, fileName)) ? Ok(fileName, "File deleted") : Fail("File not found."));
        #endregion

        #region Users, push tokens, contact
        api.MapGet("/account/users/{page:int?}/{pageSize:int?}", (int? page, int? pageSize) =>
        {
            return Slice(s.Users.OrderBy(u => u.FullName).ThenBy(u => u.Email).Select(s.UserDto), page, pageSize);
        });
        api.MapPost("/notificationtokens", async (HttpContext c) =>
        {
            var q = await Body(c.Request);
            if (q.Str("Token") is not string token) return Fail("A token is required.");
            var device = q.Str("DeviceId");
            var n = s.NotificationTokens.FirstOrDefault(x => device != null ? x.DeviceId == device : x.Token == token);
            if (n == null) s.NotificationTokens.Add(n = new NotificationToken { Id = s.NextId() });
            (n.UserId, n.Token, n.DeviceId, n.DeviceName) = (Me(c).Id, token, device, q.GetText("DeviceName"));
            return Ok(n, "Token saved");
        });
        api.MapDelete("/notificationtokens/device/{deviceId}", (string deviceId) =>
            s.NotificationTokens.RemoveAll(x => x.DeviceId == deviceId) > 0 ? Ok(true, "Token removed") : Fail("Device not found."));
        api.MapPost("/contact", async (HttpRequest r) =>
        {
            var q = await Body(r);
            if (q.Str("Email") == null) return Fail("An email address is required.");
            s.Contacts.Add(q);
            return Ok(true, "Thank you, we will be in touch.");
        });
        #endregion
    }
}
