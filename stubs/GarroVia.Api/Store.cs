// Stands in for the app's backend data: the in-memory store, filled from data.json, and the shapes it answers with.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GarroVia.Api;

public enum LocationType { TyrePosition, Site, None, Spare }
public enum LocationTypeFilter { TyrePosition, Site, None, SiteAndNoneAndSpares, Spare }
public enum MountType { Mounting, Inspecting, RemovingToSite, Rotating, MovingToSite, RemovingToSpare, MovingToSpare }
public enum StockTakeStatus { InProgress, AwaitingApproval, Rejected, Completed }
public enum Priority { High, Normal, Low }
public enum TaskState { NotStarted, InProgress, Reassigned, Completed, Cancelled }
public enum TaskOutcome { SaveAndKeep, Reassign, Complete, Cancel, Claim }
public enum OdometerMetric { Distance, WorkHours }
public enum SortOrders { NameAsc, NameDesc, RegistrationAsc, RegistrationDesc, FleetAsc, FleetDesc, LastInspectedAsc, LastInspectedDesc, TypeAsc, TypeDesc, SerialAsc, SerialDesc, LifeAsc, LifeDesc, CasingAsc, CasingDesc, PatternAsc, PatternDesc, SizeAsc, SizeDesc }

public interface IHasId { int Id { get; } }
public class NamedItem : IHasId { public int Id { get; set; } public string Name { get; set; } }
public class Pattern : NamedItem { public int MakeId { get; set; } }
public class Failure : NamedItem { public int FailureTypeId { get; set; } }
public class AxleType : NamedItem { public string Layout { get; set; } public string IconUrl { get; set; } public bool TiresRounded { get; set; } }
public class VehicleCategory { public Guid Id { get; set; } public string Name { get; set; } public string Image { get; set; } public bool AllowManualDeviceInput { get; set; } }
public class User
{
    public string Id { get; set; } public string UserName { get; set; } public string Password { get; set; }
    public string FullName { get; set; } public string Email { get; set; } public string Phone { get; set; }
    public string JobTitle { get; set; } public int CompanyId { get; set; }
    public List<string> Permissions { get; set; } = []; public JsonObject Settings { get; set; }
}
public class Vehicle : IHasId
{
    public int Id { get; set; } public string Name { get; set; } public string Registration { get; set; } public string FleetNumber { get; set; }
    public int? FleetId { get; set; } public Guid? VehicleCategoryId { get; set; } public bool IsActive { get; set; } = true;
    public OdometerMetric OdometerMetric { get; set; } public List<Axle> Axles { get; set; } = [];
}
public class Axle { public int Id { get; set; } public int AxleTypeId { get; set; } public int SizeId { get; set; } public double RecommendedPressure { get; set; } public List<TirePosition> Positions { get; set; } = []; }
public class TirePosition { public int Id { get; set; } public int Index { get; set; } public int Position { get; set; } }
public class Site : IHasId
{
    public int Id { get; set; } public string Name { get; set; } public string Description { get; set; } public string FormattedAddress { get; set; }
    public int SiteTypeId { get; set; } public bool IsActive { get; set; } = true; public DateTime? LastStockTakeDate { get; set; }
}
public class Life { public int Id { get; set; } public int PatternId { get; set; } public DateTime Start { get; set; } public double OriginalTreadDepth { get; set; } public double PurchaseCost { get; set; } }
public class TyreLocation { public int Id { get; set; } public LocationType Type { get; set; } public int? SiteId { get; set; } public int? VehicleId { get; set; } public int? TyrePositionId { get; set; } }
public class Tyre : IHasId
{
    public int Id { get; set; } public string Serial { get; set; } public bool IsActive { get; set; } = true; public int SizeId { get; set; } public string Note { get; set; }
    public List<Life> Lives { get; set; } = []; public TyreLocation Location { get; set; }
    public int? FailureId { get; set; } public bool Buffed { get; set; } public bool Rejected { get; set; } public string Comments { get; set; } public string ScrapImage { get; set; }
    public string CreatedBy { get; set; } public DateTime CreatedDate { get; set; } public string UpdatedBy { get; set; } public DateTime? UpdatedDate { get; set; }
}
public class Inspection : IHasId
{
    public int Id { get; set; } public int TyreId { get; set; } public int TyreLifeId { get; set; } public int? LocationId { get; set; } public int? VehicleId { get; set; }
    public DateTime Date { get; set; } public int? Odometer { get; set; } public double? TreadInner { get; set; } public double? TreadCenter { get; set; } public double? TreadOuter { get; set; } public double? Preasure { get; set; }
    public string CreatedBy { get; set; }
}
public class ObservationAction { public int Id { get; set; } public int ActionId { get; set; } }
public class Observation : NamedItem { public bool IsActive { get; set; } = true; public bool Notifyable { get; set; } public int TypeId { get; set; } public List<ObservationAction> Actions { get; set; } = []; }
public class TyreObservation : IHasId
{
    public int Id { get; set; } public int TyreId { get; set; } public int TyreLifeId { get; set; } public int? LocationId { get; set; } public int? InspectionId { get; set; }
    public int ObservationActionId { get; set; } public bool Resolved { get; set; } public DateTime CreatedDate { get; set; } public string CreatedBy { get; set; }
    public DateTime? ResolvedDate { get; set; } public string ResolvedBy { get; set; }
}
public class StocktakeLine { public int TyreId { get; set; } public int TyreLifeId { get; set; } public bool Checked { get; set; } public bool IncorrectLocation { get; set; } public string CreatedBy { get; set; } public DateTime CreatedDate { get; set; } }
public class TyreToAdd
{
    public int? TyreId { get; set; } public bool IsActive { get; set; } = true; public double OriginalTreadDepth { get; set; } public int PatternId { get; set; } public string Serial { get; set; }
    public int SizeId { get; set; } public DateTime Start { get; set; } public int SiteId { get; set; } public string Note { get; set; } public double PurchaseCost { get; set; }
    public TyreToAdd Copy() => (TyreToAdd)MemberwiseClone();
}
public class Stocktake
{
    public Guid Id { get; set; } public int SiteId { get; set; } public StockTakeStatus Status { get; set; } public DateTime CreatedDate { get; set; } public string CreatedBy { get; set; }
    public DateTime? SubmittedDate { get; set; } public string SubmittedBy { get; set; } public List<StocktakeLine> Lines { get; set; } = []; public List<TyreToAdd> TyresToAdd { get; set; } = [];
}
public class TaskItem : IHasId
{
    public int Id { get; set; } public Guid ProcessId { get; set; } public string Title { get; set; } public string Notes { get; set; } public Priority Priority { get; set; } = Priority.Normal;
    public DateTime? StartDate { get; set; } public DateTime? DueDate { get; set; } public bool IsActive { get; set; } = true; public TaskState TaskStatus { get; set; }
    public string AssignedToId { get; set; } public string CreatedBy { get; set; } public DateTime CreatedDate { get; set; } public string UpdatedBy { get; set; } public DateTime? UpdatedDate { get; set; }
    public int? TyreId { get; set; } public int? VehicleId { get; set; } public int? TyreObservationId { get; set; } public string AttachmentsJSON { get; set; }
    public TaskItem Copy() => (TaskItem)MemberwiseClone();
}
public class ProcessLog
{
    public int Id { get; set; } public Guid ProcessId { get; set; } public int TaskId { get; set; } public DateTime CreatedDate { get; set; } public string CreatedBy { get; set; }
    public string AssignedToId { get; set; } public TaskOutcome? TaskOutcome { get; set; } public string Comment { get; set; }
    public string TaskOutcomeValue => Store.Words(TaskOutcome?.ToString() ?? "Created");
}
public class NotificationToken { public int Id { get; set; } public string UserId { get; set; } public string Token { get; set; } public string DeviceId { get; set; } public string DeviceName { get; set; } }
public class StoredFile { public Guid LocationId { get; set; } public string Name { get; set; } public byte[] Content { get; set; } }

public class Store
{
    public const int InspectedDays = 30;
    public DateTime DataDate { get; set; }
    public List<User> Users { get; set; } = [];
    public List<NamedItem> Fleets { get; set; } = [];
    public List<NamedItem> SiteTypes { get; set; } = [];
    public List<NamedItem> Makes { get; set; } = [];
    public List<NamedItem> Sizes { get; set; } = [];
    public List<NamedItem> FailureTypes { get; set; } = [];
    public List<NamedItem> Actions { get; set; } = [];
    public List<NamedItem> ObservationTypes { get; set; } = [];
    public List<Pattern> Patterns { get; set; } = [];
    public List<Failure> Failures { get; set; } = [];
    public List<AxleType> AxleTypes { get; set; } = [];
    public List<VehicleCategory> VehicleCategories { get; set; } = [];
    public List<Vehicle> Vehicles { get; set; } = [];
    public List<Site> Sites { get; set; } = [];
    public List<Tyre> Tyres { get; set; } = [];
    public List<Inspection> Inspections { get; set; } = [];
    public List<Observation> Observations { get; set; } = [];
    public List<TyreObservation> TyreObservations { get; set; } = [];
    public List<Stocktake> Stocktakes { get; set; } = [];
    public List<TaskItem> Tasks { get; set; } = [];
    public List<ProcessLog> ProcessLogs { get; set; } = [];
    public List<NotificationToken> NotificationTokens { get; set; } = [];
    public List<JsonObject> Contacts { get; set; } = [];
    public List<JsonObject> UserLocations { get; set; } = [];
    public List<StoredFile> Files { get; set; } = [];
    [JsonIgnore] public Dictionary<string, User> AccessTokens { get; } = [];
    [JsonIgnore] public Dictionary<string, User> RefreshTokens { get; } = [];
    /// <summary>The signed-in user of the request being answered (one is answered at a time).</summary>
    [JsonIgnore] public User Viewer { get; set; }
    int _next;

    public int NextId() => ++_next;

    public static Store Load(string path)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options);
        Shift(store, DateTime.UtcNow.Date - store.DataDate.Date);
        store._next = 1000;
        return store;
    }

    // The data file's dates are written as of DataDate; they move so that "recent" stays recent.
    static void Shift(object o, TimeSpan d)
    {
        if (o is System.Collections.IList l) { foreach (var x in l) Shift(x, d); return; }
        if (o == null || o.GetType().Namespace != typeof(Store).Namespace) return;
        foreach (var p in o.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            if (p.GetValue(o) is DateTime t && t != default) p.SetValue(o, DateTime.SpecifyKind(t + d, DateTimeKind.Utc)); else Shift(p.GetValue(o), d);
    }

    #region Lookups
    public static T Get<T>(List<T> l, int? id) where T : IHasId => l.FirstOrDefault(x => x.Id == id);
    public User UserById(string id) => Users.FirstOrDefault(u => string.Equals(u.Id, id, StringComparison.OrdinalIgnoreCase));
    public static string Words(string s) => System.Text.RegularExpressions.Regex.Replace(s, "(?<=[a-z])(?=[A-Z])", " ");
    public static string Display(User u) => u == null ? null : u.FullName ?? u.UserName;
    public static Life CurrentLife(Tyre t) => t.Lives[^1];
    public static string LifeName(Tyre t, Life l) { var i = t.Lives.IndexOf(l); return i == 0 ? "New" : $"Recap {i}"; }
    public NamedItem MakeOf(Life l) => Get(Makes, Get(Patterns, l.PatternId)?.MakeId);
    public Tyre TyreByLife(int lifeId) => Tyres.FirstOrDefault(t => t.Lives.Any(l => l.Id == lifeId));
    public Inspection LastInspection(Tyre t) => Inspections.Where(i => i.TyreLifeId == CurrentLife(t).Id).OrderBy(i => i.Date).ThenBy(i => i.Id).LastOrDefault();
    public static bool Recent(DateTime? d) => d > DateTime.UtcNow.AddDays(-InspectedDays);
    public (Vehicle v, Axle a, TirePosition p) FindPosition(int? posId) =>
        Vehicles.SelectMany(v => v.Axles.SelectMany(a => a.Positions.Where(p => p.Id == posId).Select(p => (v, a, p)))).FirstOrDefault();
    public Tyre Occupant(int posId) => Tyres.FirstOrDefault(t => t.IsActive && t.Location?.Type == LocationType.TyrePosition && t.Location.TyrePositionId == posId);
    public DateTime? LastInspected(Vehicle v) => Inspections.Where(i => i.VehicleId == v.Id).Max(i => (DateTime?)i.Date);
    public int? Odometer(Vehicle v) => Inspections.Where(i => i.VehicleId == v.Id && i.Odometer != null).OrderBy(i => i.Date).LastOrDefault()?.Odometer;
    public Stocktake ActiveStocktake(int siteId) => Stocktakes.FirstOrDefault(s => s.SiteId == siteId && s.Status != StockTakeStatus.Completed);
    public IEnumerable<Tyre> TyresAt(int siteId) => Tyres.Where(t => t.IsActive && t.Location?.Type == LocationType.Site && t.Location.SiteId == siteId);
    public string ProcessCreator(Guid p) => Tasks.Where(t => t.ProcessId == p).OrderBy(t => t.Id).FirstOrDefault()?.CreatedBy;
    public TaskItem LatestTask(Guid p) => Tasks.Where(t => t.ProcessId == p).OrderBy(t => t.Id).LastOrDefault();

    public string LocationText(TyreLocation l)
    {
        var v = Get(Vehicles, l?.VehicleId);
        return l?.Type switch
        {
            LocationType.TyrePosition => $"{v?.Name} ({v?.Registration}) #{FindPosition(l.TyrePositionId).p?.Position}",
            LocationType.Spare => $"Spare on {v?.Name} ({v?.Registration})",
            LocationType.Site => Get(Sites, l.SiteId)?.Name,
            _ => "None"
        };
    }
    #endregion

    #region Units
    // The store keeps bar, mm and km; answers go out, and bodies come in, in the signed-in user's units
    // (the settings' enum values index the factors). Work hours stay minutes.
    static readonly Dictionary<string, double[]> Factors = new()
    {
        ["Pressure"] = [1, 14.5038, 100],
        ["TreadDepth"] = [1, 32 / 25.4],
        ["Distance"] = [1, 1 / 1.609344]
    };

    double Factor(string measure) => Factors[measure][Viewer?.Settings?[measure]?.GetValue<int>() ?? 0];
    public double? Out(string measure, double? value) => value == null ? null : Math.Round(value.Value * Factor(measure), 2);
    public double? In(string measure, double? value) => value / Factor(measure);

    /// <summary>An odometer reading of the vehicle, out to the user or in from the user.</summary>
    public int? Reading(Vehicle v, int? value, bool incoming) => v?.OdometerMetric == OdometerMetric.WorkHours || value == null
        ? value : (int)Math.Round((incoming ? In("Distance", value) : Out("Distance", value)).Value);
    #endregion

    #region Answer shapes
    public object UserDto(User u) => new { u.Id, u.UserName, u.FullName, u.Email, u.Phone, u.JobTitle, DisplayName = Display(u) };
    public object SiteDto(Site s) => s == null ? null : new { s.Id, s.Name, s.Description, s.FormattedAddress, s.SiteTypeId, SiteType = Get(SiteTypes, s.SiteTypeId), s.IsActive, s.LastStockTakeDate };
    public object PatternDto(Pattern p) => p == null ? null : new { p.Id, p.Name, p.MakeId, Make = Get(Makes, p.MakeId) };
    public object ObservationActionDto(int id, bool withObservation = false)
    {
        var o = Observations.FirstOrDefault(o => o.Actions.Any(a => a.Id == id));
        var a = o?.Actions.First(a => a.Id == id);
        return a == null ? null : new { a.Id, ObservationId = o.Id, a.ActionId, Action = Get(Actions, a.ActionId), Observation = withObservation ? ObservationDto(o, false) : null };
    }
    public object ObservationDto(Observation o, bool actions = true)
    {
        var list = actions ? o.Actions.Select(a => ObservationActionDto(a.Id)).ToList() : null;
        return new { o.Id, o.Name, o.IsActive, o.Notifyable, ObservationTypeId = o.TypeId, Type = Get(ObservationTypes, o.TypeId), AvailableActions = list, ObservationActions = list };
    }

    public object VehicleOverview(Vehicle v) => new
    {
        v.Id, v.Name, v.Registration, v.FleetNumber, v.FleetId, FleetText = Get(Fleets, v.FleetId)?.Name, v.IsActive, v.VehicleCategoryId,
        Image = VehicleCategories.FirstOrDefault(c => c.Id == v.VehicleCategoryId)?.Image, v.OdometerMetric, O_LastInspection = LastInspected(v), O_Odometer = Reading(v, Odometer(v), false)
    };

    public object VehicleDto(Vehicle v)
    {
        return new
        {
            v.Id, v.Name, v.Registration, v.FleetNumber, v.FleetId, FleetText = Get(Fleets, v.FleetId)?.Name, v.IsActive, v.VehicleCategoryId,
            VehicleCategory = VehicleCategories.FirstOrDefault(c => c.Id == v.VehicleCategoryId), v.OdometerMetric, O_LastInspection = LastInspected(v), O_Odometer = Reading(v, Odometer(v), false),
            Axles = v.Axles.Select(a => new
            {
                a.Id, VehicleId = v.Id, a.SizeId, RecommendedPressure = Out("Pressure", a.RecommendedPressure), a.AxleTypeId, AxleType = Get(AxleTypes, a.AxleTypeId), Vehicle = new { v.Id, v.Name, v.Registration },
                TirePositions = a.Positions.Select(p => new { p.Id, AxleId = a.Id, p.Index, p.Position, CurrentLocation = Occupant(p.Id) is Tyre t ? LocationDto(t, false) : null })
            })
        };
    }

    public object LocationDto(Tyre t, bool withPosition)
    {
        var l = t.Location;
        if (l == null) return null;
        var (v, a, p) = FindPosition(l.TyrePositionId);
        return new
        {
            l.Id, LocationType = l.Type, l.SiteId, Site = SiteDto(Get(Sites, l.SiteId)), l.VehicleId, l.TyrePositionId, TyreId = t.Id, TyreLifeId = CurrentLife(t).Id, Name = LocationText(l),
            TyrePosition = withPosition && p != null ? new
            {
                p.Id, AxleId = a.Id, p.Index, p.Position,
                Axle = new { a.Id, a.SizeId, RecommendedPressure = Out("Pressure", a.RecommendedPressure), AxleType = Get(AxleTypes, a.AxleTypeId), Vehicle = new { v.Id, v.Name, v.Registration } }
            } : null,
            LastInspection = InspectionDto(LastInspection(t))
        };
    }

    public object InspectionDto(Inspection i) => i == null ? null : new
    {
        i.Id, i.TyreId, i.TyreLifeId, i.LocationId, i.VehicleId, i.Date, Odometer = Reading(Get(Vehicles, i.VehicleId), i.Odometer, false), TreadInner = Out("TreadDepth", i.TreadInner),
        TreadCenter = Out("TreadDepth", i.TreadCenter), TreadOuter = Out("TreadDepth", i.TreadOuter), Preasure = Out("Pressure", i.Preasure), i.CreatedBy
    };

    public object LifeDto(Tyre t, Life l) => new
    {
        l.Id, TyreId = t.Id, l.PatternId, Pattern = PatternDto(Get(Patterns, l.PatternId)), l.Start, OriginalTreadDepth = Out("TreadDepth", l.OriginalTreadDepth), l.PurchaseCost, Name = LifeName(t, l),
        CurrentLocation = l == CurrentLife(t) ? LocationDto(t, true) : null
    };

    public object TyreDto(Tyre t) => new
    {
        t.Id, t.Serial, t.IsActive, t.SizeId, Size = Get(Sizes, t.SizeId), t.Note, CurrentLifeName = LifeName(t, CurrentLife(t)), CurrentLife = LifeDto(t, CurrentLife(t)), FirstLife = LifeDto(t, t.Lives[0]),
        Lives = t.Lives.Select(l => LifeDto(t, l)), t.FailureId, t.Buffed, t.Rejected, t.Comments, t.CreatedBy, t.CreatedDate, t.UpdatedBy, t.UpdatedDate
    };

    public object TyreOverview(Tyre t)
    {
        var l = CurrentLife(t);
        return new
        {
            t.Id, LifeId = l.Id, t.Serial, Casing = MakeOf(t.Lives[0])?.Name, Pattern = Get(Patterns, l.PatternId)?.Name, Size = Get(Sizes, t.SizeId)?.Name, Life = LifeName(t, l),
            Location = t.IsActive ? LocationText(t.Location) : "Scrapped", LocationId = t.Location?.Id, LocationType = t.Location?.Type, SiteId = t.Location?.SiteId,
            VehicleId = t.Location?.VehicleId, TyrePositionId = t.Location?.TyrePositionId, t.IsActive, t.SizeId, l.PatternId, LastInspection = InspectionDto(LastInspection(t))
        };
    }

    public object TyreObservationDto(TyreObservation o)
    {
        var task = Tasks.Where(t => t.TyreObservationId == o.Id).Select(t => LatestTask(t.ProcessId)).FirstOrDefault();
        return new
        {
            o.Id, o.TyreId, o.TyreLifeId, o.LocationId, o.InspectionId, o.ObservationActionId, ObservationAction = ObservationActionDto(o.ObservationActionId, true),
            o.Resolved, o.ResolvedDate, o.ResolvedBy, o.CreatedDate, o.CreatedBy, Task = task == null ? null : TaskDto(task)
        };
    }

    public object StocktakeDto(Stocktake s)
    {
        var done = s.Status == StockTakeStatus.Completed;
        return new
        {
            s.Id, s.SiteId, Site = SiteDto(Get(Sites, s.SiteId)), s.Status, s.CreatedDate, s.CreatedBy, s.SubmittedDate, s.SubmittedBy,
            TyresFound = s.Lines.Count(l => l.Checked), TyresFoundRightLocation = s.Lines.Count(l => l.Checked && !l.IncorrectLocation),
            TyresFoundWrongLocation = s.Lines.Count(l => l.Checked && l.IncorrectLocation), TyresNotAdded = s.TyresToAdd.Count(x => x.TyreId == null),
            TyresNotFound = done ? s.Lines.Count(l => !l.Checked) : TyresAt(s.SiteId).Count(t => s.Lines.All(l => l.TyreId != t.Id)),
            AdditionalData = new { TyresToAdd = s.TyresToAdd.Select(x => { var c = x.Copy(); c.OriginalTreadDepth = Out("TreadDepth", x.OriginalTreadDepth).Value; return c; }) }, s.Lines
        };
    }

    public object TaskDto(TaskItem t)
    {
        JsonObject a = null;
        try { a = JsonNode.Parse(t.AttachmentsJSON ?? "{}", new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject; } catch (JsonException) { }
        List<string> Names(string k) => a?[k] is JsonArray arr ? arr.Select(x => x?.ToString()).Where(x => x != null).ToList() : [];
        return new
        {
            t.Id, t.ProcessId, t.Title, t.Notes, t.Priority, t.StartDate, t.DueDate, t.IsActive, t.TaskStatus, StatusValue = Words(t.TaskStatus.ToString()),
            t.AssignedToId, AssignedToValue = Display(UserById(t.AssignedToId)), t.CreatedBy, CreatedByValue = Display(UserById(t.CreatedBy)), t.CreatedDate, t.UpdatedBy, t.UpdatedDate,
            t.TyreId, t.VehicleId, t.TyreObservationId, t.AttachmentsJSON, TaskAttachments = new { Images = Names("Images"), Attachments = Names("Attachments") }
        };
    }

    public object TaskBundle(TaskItem t)
    {
        var first = Tasks.Where(x => x.ProcessId == t.ProcessId).OrderBy(x => x.Id).First();
        var tyre = Get(Tyres, t.TyreId); var v = Get(Vehicles, t.VehicleId);
        return new
        {
            Task = TaskDto(t), Process = new { Id = t.ProcessId, first.CreatedBy, first.CreatedDate },
            Tyre = tyre == null ? null : new { tyre.Id, tyre.Serial }, Vehicle = v == null ? null : new { v.Id, v.Name, v.Registration }
        };
    }
    #endregion
}
