// Stand-in for the two servers IxnoTec's SyncService talks to and that are not available here:
// the warehouse server (http://host:port/Api/..., plus the two calls posted to /api/... directly)
// and the store's local API on http://localhost:8888. For tests and local runs; loopback only.
// All data comes from seed.json and lives in memory (WarehouseState) for the process lifetime.
using System.Globalization;
using JsonDataClass;
using JsonDataClass.Pelvilix;
using JsonDataClass.Sync;

namespace WarehouseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var urls = ArgValue(args, "--urls") ?? WarehouseServerApp.DefaultUrls;
            var app = WarehouseServerApp.Build(urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), ArgValue(args, "--seed"));
            app.Start();
            Console.WriteLine($"WarehouseServer listening on {string.Join(", ", app.Urls)}");
            app.WaitForShutdown();
        }

        private static string? ArgValue(string[] args, string name)
        {
            int i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }

    public static class WarehouseServerApp
    {
        public const string DefaultUrls = "http://127.0.0.1:5080;http://127.0.0.1:8888";

        /// <summary>
        /// Builds (does not start) the app bound to the given loopback URLs; port 0 picks a free
        /// port, readable from app.Urls after StartAsync. seedPath defaults to seed.json beside the
        /// assembly.
        /// </summary>
        public static WebApplication Build(string[] urls, string? seedPath = null)
        {
            foreach (var url in urls)
            {
                var host = new Uri(url).Host;
                if (host != "localhost" && !(System.Net.IPAddress.TryParse(host.Trim('[', ']'), out var ip) && System.Net.IPAddress.IsLoopback(ip)))
                {
                    throw new ArgumentException($"Loopback URLs only: {url}");
                }
            }

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var state = WarehouseState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(state);

            var app = builder.Build();
            foreach (var url in urls)
            {
                app.Urls.Add(url);
            }

            // Connection checks by the client: any 200 on either port.
            app.MapGet("/", () => Results.Ok(new { Service = "WarehouseServer", Serials = state.GetSerials().Count }));

            MapWarehouse(app.MapGroup("/Api"), state);
            MapStoreApi(app, state);
            return app;
        }

        /// <summary>The in-memory state of a built app, for assertions in tests.</summary>
        public static WarehouseState GetState(this WebApplication app)
        {
            return app.Services.GetRequiredService<WarehouseState>();
        }

        private static void MapWarehouse(IEndpointRouteBuilder routes, WarehouseState state)
        {
            routes.MapPost("V3/Authenticate/Login", (JsonAuth body) =>
            {
                var header = state.Login(body.Username, body.Password);
                return header == null
                    ? Results.Json(new JsonAuthResponse { Success = false, Message = "Invalid username or password" }, statusCode: 401)
                    : Results.Ok(new JsonAuthResponse { Success = true, Message = $"Welcome {body.Username}", AuthHeader = header });
            });

            // The client sends this one without a token.
            routes.MapGet("V1/Pelvilix/POSUpdate/GetPOSDetails_V2", () =>
            {
                var pending = state.GetPendingPos();
                return Results.Ok(new PelvilixJsonGetPOSResp_V2 { Success = true, Message = $"{pending.Count} pending line(s)", Details = pending });
            });

            var secured = routes.MapGroup("").AddEndpointFilter(async (context, next) =>
                state.IsAuthorized(context.HttpContext.Request.Headers.Authorization) ? await next(context) : Results.Unauthorized());

            secured.MapGet("V3/Authenticate/GetVersion", () => Results.Ok(new JsonVersionResponse
            {
                Success = true, MWVersion = state.Seed.MWVersion, ApiVersion = state.Seed.ApiVersion, MWUrl = state.Seed.MWLink, ApiUrl = state.Seed.ApiLink
            }));

            secured.MapGet("V2/MarkSold/GetRfidReaderSettings", () =>
                Results.Ok(new JsonReaderCfgResponse { Success = true, Message = $"{state.Seed.ReaderSettings.Count} reader(s)", Readers = state.Seed.ReaderSettings }));

            secured.MapGet("V2/rfid/Reader/GetRFIDStations", () => Results.Ok(new RfidStationResp { Success = true, Stations = state.Seed.Stations }));

            secured.MapGet("V2/Dorvanix/MarkSold/GetItemSerialsTotalCount", (string? lastSyncDate) =>
            {
                if (!TryParseSyncDate(lastSyncDate, out var since))
                {
                    return Results.BadRequest(new JsonSerialCountResponse { Success = false, Message = $"Bad lastSyncDate '{lastSyncDate}'" });
                }
                var changed = state.ChangedSince(since);
                return Results.Ok(new JsonSerialCountResponse
                {
                    Success = true, Message = changed.Count.ToString(CultureInfo.InvariantCulture),
                    // First and last serial in the order GetItemSerialsBySyncDate2 pages them, so the
                    // client's loop ends on the batch whose last id is EndId.
                    StartId = changed.FirstOrDefault()?.ItemSerialId ?? 0, EndId = changed.LastOrDefault()?.ItemSerialId ?? 0,
                    ItemBrandIds = state.Seed.ItemBrandIds, WarehouseList = state.Seed.WarehouseList
                });
            });

            // Keyset paging by UpdatedDate (strictly after LastBatchTimestamp).
            secured.MapPost("V2/Dorvanix/MarkSold/GetItemSerialsBySyncDate2", (JsonSerialSoldInfoPost body) =>
            {
                var after = WarehouseState.ToSyncZone(body.LastBatchTimestamp);
                return SerialPage(body, state.ChangedSince(body.LastSyncDate).Where(s => after == null || s.UpdatedDate > after));
            });

            // Keyset paging by ItemSerialId (strictly after LastId).
            secured.MapPost("V2/Dorvanix/MarkSold/GetItemSerialsBySyncDate", (JsonSerialSoldInfoPost body) =>
                SerialPage(body, state.ChangedSince(body.LastSyncDate).OrderBy(s => s.ItemSerialId).Where(s => s.ItemSerialId > body.LastId)));

            secured.MapGet("V2/MarkSold/GetItemSerialRangeId", (string? lastSyncDate) =>
                Results.Ok(new JsonBatchRangeResponse { Success = TryParseSyncDate(lastSyncDate, out _) }));

            secured.MapGet("V2/MarkSold/GetItemSerialsByRange", (long startId, long lastId) =>
                Results.Ok(new JsonSerialInfoResponse { Success = true, Message = state.CountInRange(startId, lastId).ToString(CultureInfo.InvariantCulture) }));

            // The client posts this one to http://host:port/api/... (matched by the /Api group).
            secured.MapPost("V2/Dorvanix/MarkSold/UpdateItemSerialsMySql", (JsonPosting body) =>
            {
                if (body.Serials == null)
                {
                    return Results.BadRequest(new JsonPostingResponse { Success = false, Message = "Serials missing" });
                }
                var (marked, unknown) = state.MarkSold(body.Serials.Select(s => s.Epc));
                var message = $"{marked} serial(s) marked sold" + (unknown.Count == 0 ? "" : $"; unknown EPC(s): {string.Join(", ", unknown)}");
                return Results.Ok(new JsonPostingResponse { Success = true, Message = message });
            });

            secured.MapPost("V2/rfid/Reader/UpdateRFIDReaderStatus", (RfidReaderStatusPost body) =>
                Results.Ok(new JsonPostingResponse { Success = true, Message = $"{state.UpdateReaderStatus(body)} reader status(es) kept" }));

            secured.MapPost("V1/Pelvilix/POSUpdate/UpdatePOSTransaction_V2", (PelvilixJsonPOSUpdate body) =>
            {
                var (success, message) = state.ApplyPosTransaction(body);
                return Results.Ok(new JsonPostingResponse { Success = success, Message = message });
            });

            // The client posts this one to http://host:port/api/... (matched by the /Api group).
            secured.MapPost("V1/Pelvilix/POSUpdate/UpdateAntiTheftLoggingMySql", (JsonPosting body) =>
            {
                if (body.Serials == null)
                {
                    return Results.BadRequest(new JsonPostingResponse { Success = false, Message = "Serials missing" });
                }
                state.AddAlarmLogs(body.Serials);
                return Results.Ok(new JsonPostingResponse { Success = true, Message = $"{body.Serials.Count} alarm record(s) kept" });
            });
        }

        // The store's local API (http://localhost:8888); served on every bound port.
        private static void MapStoreApi(IEndpointRouteBuilder routes, WarehouseState state)
        {
            routes.MapPost("api/v2/marksold/postrfidraw", (HttpRequest request, JsonPosting body) =>
            {
                if (string.IsNullOrWhiteSpace(request.Headers["x-api-key"]))
                {
                    return Results.Json(new JsonPostingResponse { Success = false, Message = "x-api-key header missing" }, statusCode: 401);
                }
                return Results.Ok(new JsonPostingResponse { Success = true, Message = $"{state.AddRawReads(body)} read(s) kept" });
            });

            routes.MapPost("api/V1/Pelvilix/POSUpdate/UpdateAntiTheftLogging", (PelvilixJsonAntiTheftLoggingUpdate body) =>
            {
                state.AddLocalAlarmLog(body);
                return Results.Ok(new JsonPostingResponse { Success = true, Message = $"Alarm record kept for {body.Epc}" });
            });
        }

        private static IResult SerialPage(JsonSerialSoldInfoPost body, IEnumerable<JsonSerialSoldInfo> candidates)
        {
            if (body.BatchSize <= 0)
            {
                return Results.BadRequest(new JsonSerialSoldInfoResponse { Success = false, Message = "BatchSize must be positive" });
            }
            var page = candidates.Take(body.BatchSize).ToList();
            return Results.Ok(new JsonSerialSoldInfoResponse { Success = true, Message = $"{page.Count} serial(s)", Serials = page });
        }

        // The client sends "yyyy-MM-dd HH:mm:ss" in WarehouseState.SyncZone; absent or empty means no lower bound.
        // ChangedSince brings the date to that zone.
        private static bool TryParseSyncDate(string? text, out DateTime? date)
        {
            date = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            if (DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                date = parsed;
                return true;
            }
            return false;
        }
    }
}
