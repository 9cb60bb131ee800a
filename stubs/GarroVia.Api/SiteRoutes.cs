// Stands in for the app's backend: sites, site types and stock takes (lines, not-loaded tyres, submit).
using System.Text.Json.Nodes;

namespace GarroVia.Api;

public static partial class ApiServer
{
    const string Refresh = " Refreshing your stocktake...";

    static void MapSites(RouteGroupBuilder api, Store s)
    {
        api.MapGet("/sitetypes", () => s.SiteTypes);
        api.MapPost("/sites/search", async (HttpRequest r) =>
        {
            var q = await Body(r);
            string search = q.Str("Search"); int? type = q.GetInt("SiteTypeId"); bool? active = q.GetBool("Active"), inspected = q.GetBool("Inspected"); var ex = q.Ints("Exclude") ?? [];
            var l = s.Sites.Where(x => (search == null || Has(x.Name, search) || Has(x.Description, search)) && (type == null || x.SiteTypeId == type)
                && (active == null || x.IsActive == active) && (inspected == null || Store.Recent(x.LastStockTakeDate) == inspected) && !ex.Contains(x.Id));
            l = Sort(l, q.GetEnum<SortOrders>("SortOrder"), x => x.Id, ("Name", x => x.Name), ("Type", x => Store.Get(s.SiteTypes, x.SiteTypeId)?.Name), ("LastInspected", x => x.LastStockTakeDate));
            return Page(l.Select(s.SiteDto), q.GetInt("Page"), q.GetInt("PageSize"));
        });
        api.MapGet("/sites/{id:int}", (int id) => Store.Get(s.Sites, id) is Site x ? Results.Json(s.SiteDto(x)) : Bad("Site not found.", 404));

        var st = api.MapGroup("/stocktakes");
        Stocktake Find(Guid id) => s.Stocktakes.FirstOrDefault(x => x.Id == id);
        IResult Change(Guid id, Func<Stocktake, string> act)
        {
            if (Find(id) is not Stocktake x) return Fail("Stocktake not found.");
            if (x.Status != StockTakeStatus.InProgress) return Fail("This stocktake is no longer in progress." + Refresh);
            return act(x) is string err ? Fail(err) : Ok(s.StocktakeDto(x));
        }
        TyreToAdd Entry(JsonObject q, Stocktake x) => new()
        {
            TyreId = q.GetInt("TyreId"), IsActive = q.GetBool("IsActive") ?? true, OriginalTreadDepth = s.In("TreadDepth", q.GetDouble("OriginalTreadDepth")) ?? 0, PatternId = q.GetInt("PatternId") ?? 0, Serial = q.Str("Serial"),
            SizeId = q.GetInt("SizeId") ?? 0, Start = q.GetDate("Start") ?? DateTime.UtcNow, SiteId = x.SiteId, Note = q.GetText("Note"), PurchaseCost = q.GetDouble("PurchaseCost") ?? 0
        };
        TyreToAdd Listed(Stocktake x, string serial) => x.TyresToAdd.FirstOrDefault(e => string.Equals(e.Serial, serial, StringComparison.OrdinalIgnoreCase));

        st.MapPost("/site/{siteId:int}", (HttpContext c, int siteId) =>
        {
            if (Store.Get(s.Sites, siteId) == null) return Fail("Site not found.");
            if (s.ActiveStocktake(siteId) != null) return Fail("This site already has a stocktake in progress.");
            var x = new Stocktake { Id = Guid.NewGuid(), SiteId = siteId, Status = StockTakeStatus.InProgress, CreatedDate = DateTime.UtcNow, CreatedBy = Me(c).Id };
            s.Stocktakes.Add(x);
            return Ok(s.StocktakeDto(x), "Stocktake started");
        });
        st.MapGet("/site/{siteId:int}/active", (int siteId) => Ok(s.ActiveStocktake(siteId) is Stocktake x ? s.StocktakeDto(x) : null));
        st.MapGet("/site/{siteId:int}/latest", (int siteId) =>
            Ok(s.Stocktakes.Where(x => x.SiteId == siteId && x.Status == StockTakeStatus.Completed).OrderBy(x => x.SubmittedDate).LastOrDefault() is Stocktake x ? s.StocktakeDto(x) : null));
        st.MapGet("/search", (int? page, int? pageSize, int? siteId, StockTakeStatus? status) =>
        {
            return Slice(s.Stocktakes.Where(x => (siteId == null || x.SiteId == siteId) && (status == null || x.Status == status)).OrderByDescending(x => x.CreatedDate).Select(s.StocktakeDto), page, pageSize);
        });
        st.MapGet("/{id:guid}", (Guid id) => Find(id) is Stocktake x ? Ok(s.StocktakeDto(x)) : Fail("Stocktake not found."));
        st.MapPut("/{id:guid}/lines", async (HttpContext c, Guid id) =>
        {
            var q = await Body(c.Request);
            return Change(id, x =>
            {
                if (Store.Get(s.Tyres, q.GetInt("TyreId")) is not Tyre t) return "Tyre not found.";
                if (x.Lines.Any(l => l.TyreId == t.Id)) return $"Tyre {t.Serial} is already checked." + Refresh;
                x.Lines.Add(new StocktakeLine { TyreId = t.Id, TyreLifeId = q.GetInt("TyreLifeId") ?? Store.CurrentLife(t).Id, Checked = true, IncorrectLocation = q.GetBool("IncorrectLocation") ?? false, CreatedBy = Me(c).Id, CreatedDate = DateTime.UtcNow });
                return null;
            });
        });
        st.MapDelete("/{id:guid}/lines/{tyreId:int}", (Guid id, int tyreId) =>
            Change(id, x => x.Lines.RemoveAll(l => l.TyreId == tyreId) > 0 ? null : "This tyre is not checked." + Refresh));
        st.MapPut("/{id:guid}/tyres", async (HttpContext c, Guid id) =>
        {
            var q = await Body(c.Request);
            return Change(id, x =>
            {
                var e = Entry(q, x);
                if (e.Serial == null) return "A serial number is required.";
                if (Listed(x, e.Serial) != null) return $"Serial {e.Serial} is already on this stocktake's not-loaded list.";
                if (s.Tyres.Any(t => t.Serial.Equals(e.Serial, StringComparison.OrdinalIgnoreCase))) return $"A tyre with serial {e.Serial} already exists; add it as invalid stock instead.";
                if (Store.Get(s.Patterns, e.PatternId) == null) return "Choose a pattern.";
                if (Store.Get(s.Sizes, e.SizeId) == null) return "Choose a size.";
                e.TyreId = null;
                x.TyresToAdd.Add(e);
                return null;
            });
        });
        st.MapPost("/{id:guid}/tyres/create", async (HttpContext c, Guid id) =>
        {
            var q = await Body(c.Request);
            return Change(id, x =>
            {
                var e = Listed(x, q.Str("Serial"));
                if (e == null || e.TyreId != null) return "This tyre is no longer waiting to be loaded." + Refresh;
                q["SiteId"] = x.SiteId;
                if (NewTyre(s, Me(c), q, out var t) is string err) return err;
                e.TyreId = t.Id;
                x.Lines.Add(new StocktakeLine { TyreId = t.Id, TyreLifeId = Store.CurrentLife(t).Id, Checked = true, CreatedBy = Me(c).Id, CreatedDate = DateTime.UtcNow });
                return null;
            });
        });
        st.MapPut("/{id:guid}/tyres/remove", async (HttpContext c, Guid id) =>
        {
            var q = await Body(c.Request);
            return Change(id, x => x.TyresToAdd.Remove(Listed(x, q.Str("Serial"))) ? null : "This tyre is no longer on the not-loaded list." + Refresh);
        });
        st.MapDelete("/{id:guid}", (HttpContext c, Guid id) =>
        {
            if (Find(id) is not Stocktake x) return Fail("Stocktake not found.");
            // As the app offers it: a submitted stocktake may be deleted with sites.manage; the site's date then comes from the latest one left.
            if (x.Status == StockTakeStatus.Completed && !Me(c).Permissions.Contains("sites.manage")) return Fail("Only a site manager can delete a submitted stocktake.");
            s.Stocktakes.Remove(x);
            Store.Get(s.Sites, x.SiteId).LastStockTakeDate = s.Stocktakes.Where(y => y.SiteId == x.SiteId && y.Status == StockTakeStatus.Completed).Max(y => y.SubmittedDate);
            return Ok(s.StocktakeDto(x), "Stocktake deleted");
        });
        st.MapPost("/{id:guid}/submit", (HttpContext c, Guid id) => Change(id, x =>
        {
            foreach (var t in s.TyresAt(x.SiteId).Where(t => x.Lines.All(l => l.TyreId != t.Id)).ToList())
                x.Lines.Add(new StocktakeLine { TyreId = t.Id, TyreLifeId = Store.CurrentLife(t).Id, CreatedBy = Me(c).Id, CreatedDate = DateTime.UtcNow });
            (x.Status, x.SubmittedDate, x.SubmittedBy) = (StockTakeStatus.Completed, DateTime.UtcNow, Me(c).Id);
            Store.Get(s.Sites, x.SiteId).LastStockTakeDate = x.SubmittedDate;
            return null;
        }));
    }
}
