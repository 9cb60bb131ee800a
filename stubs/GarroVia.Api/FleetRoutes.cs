// Stands in for the app's backend: reference lists, fleets, vehicles, tyres, tyre cards (inspections and moves) and tyre observations.
using System.Text.Json.Nodes;

namespace GarroVia.Api;

public record TyreQuery(int? Page, int? PageSize, string Search, int? CasingId, int? PatternId, int? SizeId, int? VehicleId, bool? Active, bool? Mounted,
    LocationTypeFilter? LocationType, bool? Inspected, int? SiteId, Guid? StockTakeId, bool? StockTakeLineFound, bool? ExcludeSite,
    bool? StockTakeLineChecked, bool? StockTakeLineIncorrectLocation, SortOrders? SortOrder);

public static partial class ApiServer
{
    static void MapFleet(RouteGroupBuilder api, Store s)
    {
        #region Reference lists
        api.MapGet("/makes", () => s.Makes);
        api.MapGet("/patterns", () => s.Patterns.Select(s.PatternDto));
        api.MapGet("/sizes", () => s.Sizes);
        api.MapGet("/failuretypes", () => s.FailureTypes);
        api.MapGet("/failures", () => s.Failures);
        api.MapGet("/actions", () => s.Actions);
        api.MapGet("/observationtypes", () => s.ObservationTypes);
        api.MapGet("/observations", () => s.Observations.Select(o => s.ObservationDto(o)));
        api.MapGet("/axletypes", () => s.AxleTypes);
        api.MapGet("/vehiclecategories", () => Ok(s.VehicleCategories));
        api.MapPost("/fleets/search", async (HttpRequest r) =>
        {
            var q = await Body(r); var ex = q.Ints("Exclude") ?? [];
            return Page(Sort(s.Fleets.Where(f => !ex.Contains(f.Id)), null, f => f.Id, ("Name", f => f.Name)), q.GetInt("Page"), q.GetInt("PageSize"));
        });
        #endregion

        #region Vehicles
        api.MapPost("/vehicles/overview", async (HttpRequest r) =>
        {
            var q = await Body(r);
            string search = q.Str("Search"); int? fleet = q.GetInt("FleetId"); bool? active = q.GetBool("Active"), inspected = q.GetBool("Inspected");
            var cat = q.GetGuid("VehicleCategoryId"); var ex = q.Ints("Exclude") ?? [];
            var list = s.Vehicles.Where(v => (search == null || Has(v.Name, search) || Has(v.Registration, search) || Has(v.FleetNumber, search))
                && (fleet == null || v.FleetId == fleet) && (active == null || v.IsActive == active) && (cat == null || v.VehicleCategoryId == cat)
                && (inspected == null || Store.Recent(s.LastInspected(v)) == inspected) && !ex.Contains(v.Id));
            list = Sort(list, q.GetEnum<SortOrders>("SortOrder"), v => v.Id, ("Name", v => v.Name), ("Registration", v => v.Registration),
                ("Fleet", v => Store.Get(s.Fleets, v.FleetId)?.Name), ("LastInspected", v => s.LastInspected(v)),
                ("Type", v => s.VehicleCategories.FirstOrDefault(c => c.Id == v.VehicleCategoryId)?.Name));
            return Page(list.Select(s.VehicleOverview), q.GetInt("Page"), q.GetInt("PageSize"));
        });
        api.MapGet("/vehicles", () => s.Vehicles.Select(s.VehicleDto));
        api.MapGet("/vehicles/{id:int}", (int id) => Store.Get(s.Vehicles, id) is Vehicle v ? Results.Json(s.VehicleDto(v)) : Bad("Vehicle not found.", 404));
        #endregion

        #region Tyres
        api.MapGet("/tyres/overview", ([AsParameters] TyreQuery q) =>
        {
            var st = s.Stocktakes.FirstOrDefault(x => x.Id == q.StockTakeId);
            StocktakeLine LineOf(Tyre t) => st?.Lines.FirstOrDefault(l => l.TyreId == t.Id);
            IEnumerable<Tyre> l = s.Tyres;
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var term = q.Search.Trim();
                l = l.Where(t => Has(t.Serial, term) || Has(s.MakeOf(t.Lives[0])?.Name, term) || Has(Store.Get(s.Patterns, Store.CurrentLife(t).PatternId)?.Name, term) || Has(Store.Get(s.Sizes, t.SizeId)?.Name, term));
            }
            if (q.CasingId != null) l = l.Where(t => s.MakeOf(t.Lives[0])?.Id == q.CasingId);
            if (q.PatternId != null) l = l.Where(t => Store.CurrentLife(t).PatternId == q.PatternId);
            if (q.SizeId != null) l = l.Where(t => t.SizeId == q.SizeId);
            if (q.VehicleId != null) l = l.Where(t => t.Location?.VehicleId == q.VehicleId);
            if (q.Active != null) l = l.Where(t => t.IsActive == q.Active);
            if (q.Mounted != null) l = l.Where(t => (t.Location?.Type == LocationType.TyrePosition) == q.Mounted);
            if (q.LocationType is LocationTypeFilter lt)
                l = l.Where(t => lt switch
                {
                    LocationTypeFilter.TyrePosition => t.Location?.Type == LocationType.TyrePosition,
                    LocationTypeFilter.Site => t.Location?.Type == LocationType.Site,
                    LocationTypeFilter.Spare => t.Location?.Type == LocationType.Spare,
                    LocationTypeFilter.None => t.Location == null || t.Location.Type == LocationType.None,
                    _ => t.Location?.Type != LocationType.TyrePosition
                });
            if (q.Inspected != null) l = l.Where(t => Store.Recent(s.LastInspection(t)?.Date) == q.Inspected);
            if (q.SiteId != null) l = l.Where(t => (t.Location?.SiteId == q.SiteId) != (q.ExcludeSite == true));
            if (q.StockTakeId != null && q.StockTakeLineFound != null) l = l.Where(t => (LineOf(t) != null) == q.StockTakeLineFound);
            if (q.StockTakeId != null && q.StockTakeLineChecked != null) l = l.Where(t => LineOf(t)?.Checked == q.StockTakeLineChecked);
            if (q.StockTakeId != null && q.StockTakeLineIncorrectLocation != null) l = l.Where(t => LineOf(t)?.IncorrectLocation == q.StockTakeLineIncorrectLocation);
            l = Sort(l, q.SortOrder, t => t.Id, ("Serial", t => t.Serial), ("Life", t => t.Lives.Count), ("Casing", t => s.MakeOf(t.Lives[0])?.Name),
                ("Pattern", t => Store.Get(s.Patterns, Store.CurrentLife(t).PatternId)?.Name), ("Size", t => Store.Get(s.Sizes, t.SizeId)?.Name));
            return Page(l.Select(s.TyreOverview), q.Page, q.PageSize);
        });
        api.MapGet("/tyres", () => s.Tyres.Select(s.TyreDto));
        api.MapGet("/tyres/{id:int}", (int id) => Store.Get(s.Tyres, id) is Tyre t ? Results.Json(s.TyreDto(t)) : Bad("Tyre not found.", 404));
        api.MapPost("/tyres", async (HttpContext c) =>
        {
            var err = NewTyre(s, Me(c), await Body(c.Request), out var t);
            return err == null ? Results.Json(s.TyreDto(t)) : Bad(err);
        });
        api.MapPut("/tyres/{id:int}", async (HttpContext c, int id) =>
        {
            var q = await Body(c.Request);
            if (Store.Get(s.Tyres, id) is not Tyre t) return Bad("Tyre not found.", 404);
            var serial = q.Str("Serial") ?? t.Serial;
            if (s.Tyres.Any(x => x != t && x.Serial.Equals(serial, StringComparison.OrdinalIgnoreCase))) return Bad($"A tyre with serial {serial} already exists.");
            var size = q.GetInt("SizeId") ?? t.SizeId;
            if (Store.Get(s.Sizes, size) == null) return Bad("Choose a size.");
            (t.Serial, t.SizeId, t.IsActive, t.UpdatedBy, t.UpdatedDate) = (serial, size, q.GetBool("IsActive") ?? t.IsActive, Me(c).Id, DateTime.UtcNow);
            return Results.Json(s.TyreDto(t));
        });
        api.MapDelete("/tyres/{id:int}", (int id) => s.Tyres.RemoveAll(t => t.Id == id) > 0 ? Results.Ok() : Bad("Tyre not found.", 404));
        api.MapPut("/tyres/scrap/{id:int}", async (HttpContext c, int id) =>
        {
            var q = await Body(c.Request);
            if (Store.Get(s.Tyres, id) is not Tyre t) return Bad("Tyre not found.", 404);
            if (!t.IsActive) return Bad("This tyre is already scrapped.");
            if (Store.Get(s.Failures, q.GetInt("FailureId")) == null) return Bad("Choose a failure reason.");
            t.IsActive = false;
            t.Location = new TyreLocation { Id = s.NextId(), Type = LocationType.None };
            (t.FailureId, t.Buffed, t.Rejected, t.Comments, t.ScrapImage) = (q.GetInt("FailureId"), q.GetBool("Buffed") ?? false, q.GetBool("Rejected") ?? false, q.GetText("Comments"), q.GetText("ImageUpload"));
            (t.UpdatedBy, t.UpdatedDate) = (Me(c).Id, DateTime.UtcNow);
            return Results.Json(s.TyreDto(t));
        });
        #endregion

        #region Tyre cards: mount, move, remove, inspect
        api.MapPost("/locations", async (HttpContext c) =>
        {
            var q = await Body(c.Request);
            var lifeId = q.GetInt("TyreLifeId");
            if ((lifeId == null ? null : s.TyreByLife(lifeId.Value)) is not Tyre t) return Bad("Tyre not found.", 404);
            if (!t.IsActive) return Bad("This tyre has been scrapped.");
            var old = t.Location; var loc = old;
            int? siteId = q.GetInt("SiteId"), vehicleId = q.GetInt("VehicleId");
            switch (q.GetEnum<MountType>("MountType") ?? MountType.Inspecting)
            {
                case MountType.Mounting or MountType.Rotating:
                    var (v, _, p) = s.FindPosition(q.GetInt("TyrePositionId"));
                    if (p == null) return Bad("Choose a tyre position.");
                    if (s.Occupant(p.Id) is Tyre o && o != t) return Bad($"Position #{p.Position} already holds tyre {o.Serial}.");
                    loc = new TyreLocation { Type = LocationType.TyrePosition, VehicleId = v.Id, TyrePositionId = p.Id };
                    break;
                case MountType.RemovingToSite or MountType.MovingToSite:
                    if (Store.Get(s.Sites, siteId) == null) return Bad("Choose a site.");
                    loc = new TyreLocation { Type = LocationType.Site, SiteId = siteId };
                    break;
                case MountType.RemovingToSpare or MountType.MovingToSpare:
                    if (Store.Get(s.Vehicles, vehicleId) == null) return Bad("Choose a vehicle.");
                    loc = new TyreLocation { Type = LocationType.Spare, VehicleId = vehicleId };
                    break;
            }
            var rows = q["TyreObservations"] as JsonArray ?? [];
            var actions = rows.OfType<JsonObject>().Select(o => o.GetInt("ObservationActionId")).ToList();
            if (actions.Any(a => a == null || s.ObservationActionDto(a.Value) == null)) return Bad("Every observation needs an action.");
            if (loc != old) { loc.Id = s.NextId(); t.Location = loc; }
            var me = Me(c).Id; var now = DateTime.UtcNow;
            var ins = new Inspection
            {
                Id = s.NextId(), TyreId = t.Id, TyreLifeId = Store.CurrentLife(t).Id, LocationId = loc?.Id, VehicleId = loc?.VehicleId ?? old?.VehicleId, Date = q.GetDate("Date") ?? now,
                TreadInner = s.In("TreadDepth", q.GetDouble("TreadInner")), TreadCenter = s.In("TreadDepth", q.GetDouble("TreadCenter")),
                TreadOuter = s.In("TreadDepth", q.GetDouble("TreadOuter")), Preasure = s.In("Pressure", q.GetDouble("Pressure")), CreatedBy = me
            };
            ins.Odometer = s.Reading(Store.Get(s.Vehicles, ins.VehicleId), q.GetInt("Odometer"), true);
            s.Inspections.Add(ins);
            foreach (var a in actions)
                s.TyreObservations.Add(new TyreObservation
                {
                    Id = s.NextId(), TyreId = t.Id, TyreLifeId = ins.TyreLifeId, LocationId = loc?.Id, InspectionId = ins.Id, ObservationActionId = a.Value, CreatedDate = now, CreatedBy = me
                });
            if (q.Str("Note") is string note) t.Note = note;
            (t.UpdatedBy, t.UpdatedDate) = (me, now);
            return Results.Json(q);
        });
        api.MapPost("/v1/locations", async (HttpContext c) =>
        {
            var q = await Body(c.Request);
            s.UserLocations.Add(new JsonObject { ["UserId"] = Me(c).Id, ["Latitude"] = q.GetDouble("Latitude"), ["Longitude"] = q.GetDouble("Longitude"), ["Date"] = DateTime.UtcNow });
            return Results.Json(q);
        });
        #endregion

        #region Tyre observations
        api.MapPost("/tyreobservations/search", async (HttpRequest r) =>
        {
            var q = await Body(r);
            int? life = q.GetInt("TyreLifeId"), loc = q.GetInt("LocationId"), ins = q.GetInt("InspectionId"); var resolved = q.GetBool("Resolved"); var tyres = q.Ints("TyreIds");
            var l = s.TyreObservations.Where(o => (life == null || o.TyreLifeId == life) && (loc == null || o.LocationId == loc) && (ins == null || o.InspectionId == ins)
                && (resolved == null || o.Resolved == resolved) && (tyres is not { Count: > 0 } || tyres.Contains(o.TyreId)));
            return Ok(Page(l.OrderByDescending(o => o.CreatedDate).ThenByDescending(o => o.Id).Select(s.TyreObservationDto), q.GetInt("Page"), q.GetInt("PageSize")));
        });
        api.MapPut("/tyreobservations/{id:int}/resolve", (HttpContext c, int id) =>
        {
            if (Store.Get(s.TyreObservations, id) is not TyreObservation o) return Fail("Observation not found.");
            if (o.Resolved) return Fail("This observation is already resolved.");
            (o.Resolved, o.ResolvedDate, o.ResolvedBy) = (true, DateTime.UtcNow, Me(c).Id);
            return Ok(s.TyreObservationDto(o), "Observation resolved");
        });
        #endregion
    }

    /// <summary>Adds a tyre at a site from a TyreAddBinding; gives the reason when it can't.</summary>
    static string NewTyre(Store s, User me, JsonObject q, out Tyre t)
    {
        t = null;
        var serial = q.Str("Serial");
        if (serial == null) return "A serial number is required.";
        if (s.Tyres.Any(x => x.Serial.Equals(serial, StringComparison.OrdinalIgnoreCase))) return $"A tyre with serial {serial} already exists.";
        if (Store.Get(s.Patterns, q.GetInt("PatternId")) == null) return "Choose a pattern.";
        if (Store.Get(s.Sizes, q.GetInt("SizeId")) == null) return "Choose a size.";
        if (Store.Get(s.Sites, q.GetInt("SiteId")) == null) return "Choose a site.";
        var now = DateTime.UtcNow;
        t = new Tyre
        {
            Id = s.NextId(), Serial = serial, SizeId = q.GetInt("SizeId").Value, IsActive = q.GetBool("IsActive") ?? true, Note = q.GetText("Note"), CreatedBy = me.Id, CreatedDate = now,
            Lives = [new Life { Id = s.NextId(), PatternId = q.GetInt("PatternId").Value, Start = q.GetDate("Start") ?? now, OriginalTreadDepth = s.In("TreadDepth", q.GetDouble("OriginalTreadDepth")) ?? 0, PurchaseCost = q.GetDouble("PurchaseCost") ?? 0 }],
            Location = new TyreLocation { Id = s.NextId(), Type = LocationType.Site, SiteId = q.GetInt("SiteId") }
        };
        s.Tyres.Add(t);
        return null;
    }
}
