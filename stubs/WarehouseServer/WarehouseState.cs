using System.Security.Cryptography;
using System.Text.Json;
using JsonDataClass;
using JsonDataClass.Pelvilix;
using JsonDataClass.Sync;

namespace WarehouseServer
{
    /// <summary>
    /// Shape of seed.json: the one user, versions and links, stations, reader settings, the
    /// store's brand and warehouse lists, the item serials and the pending POS sale lines.
    /// </summary>
    public sealed class WarehouseSeed
    {
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Warehouse { get; set; } = "";
        public bool EnableAutoMarkSold { get; set; }
        public int TokenLifetimeMinutes { get; set; } = 60;
        public string? MWVersion { get; set; }
        public string? ApiVersion { get; set; }
        public string? MWLink { get; set; }
        public string? ApiLink { get; set; }
        public List<RfidStation> Stations { get; set; } = new();
        public List<JsonReaderCfg> ReaderSettings { get; set; } = new();
        public List<int> ItemBrandIds { get; set; } = new();
        public List<string> WarehouseList { get; set; } = new();
        public List<JsonSerialSoldInfo> Serials { get; set; } = new();
        public List<PelvilixJsonPOSDetail_V2> PendingPos { get; set; } = new();
    }

    /// <summary>One tag read posted to the store's local API (postrfidraw).</summary>
    public sealed record RawRead(string? StoreCode, string? Epc, string? PosId, DateTime ReceivedAt);

    /// <summary>
    /// All server data, in memory for the process lifetime and guarded by one lock. Read methods
    /// return snapshots: stored objects are replaced, never changed, once handed out.
    /// </summary>
    public sealed class WarehouseState
    {
        private readonly object _gate = new();
        private readonly Dictionary<string, DateTime> _tokens = new();
        private readonly List<JsonSerialSoldInfo> _serials;
        private readonly List<PelvilixJsonPOSDetail_V2> _pendingPos;
        private readonly Dictionary<int, RfidReaderStatus> _readerStatuses = new();
        private readonly List<JsonSerialInfo> _alarmLogs = new();
        private readonly List<PelvilixJsonAntiTheftLoggingUpdate> _localAlarmLogs = new();
        private readonly List<RawRead> _rawReads = new();
        private DateTime _lastStamp;

        public WarehouseState(WarehouseSeed seed)
        {
            Seed = seed;
            _serials = seed.Serials.Select(s => Copy(s, s.IsSold, s.UpdatedDate)).ToList();
            _pendingPos = seed.PendingPos.ToList();
            _lastStamp = _serials.Max(s => s.UpdatedDate) ?? DateTime.MinValue;
        }

        /// <summary>The seed as loaded; its Serials and PendingPos lists are never changed.</summary>
        public WarehouseSeed Seed { get; }

        public static WarehouseState Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var seed = JsonSerializer.Deserialize<WarehouseSeed>(File.ReadAllText(path), options)
                ?? throw new InvalidDataException($"Empty seed file {path}");
            return new WarehouseState(seed);
        }

        /// <summary>The zone SyncUserControl converts its sync dates to; the serials' dates are its wall-clock.</summary>
        public static readonly TimeZoneInfo SyncZone = TimeZoneInfo.FindSystemTimeZoneById("Singapore Standard Time");

        /// <summary>Brings a client date to SyncZone wall-clock; dates without a zone are taken as they are.</summary>
        public static DateTime? ToSyncZone(DateTime? date)
        {
            return date is DateTime d && d.Kind != DateTimeKind.Unspecified ? TimeZoneInfo.ConvertTime(d, SyncZone) : date;
        }

        public JsonAuthHeader? Login(string? username, string? password)
        {
            if (!string.Equals(username, Seed.Username, StringComparison.OrdinalIgnoreCase) || password != Seed.Password)
            {
                return null;
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            var validTill = DateTime.Now.AddMinutes(Seed.TokenLifetimeMinutes);
            lock (_gate)
            {
                _tokens[token] = validTill;
            }
            return new JsonAuthHeader
            {
                Token = token, ValidTill = validTill, Warehouse = Seed.Warehouse, EnableAutoMarkSold = Seed.EnableAutoMarkSold,
                MWVersion = Seed.MWVersion, ApiVersion = Seed.ApiVersion, MWLink = Seed.MWLink, ApiLink = Seed.ApiLink
            };
        }

        /// <summary>True for "Bearer token" with a known token that has not expired.</summary>
        public bool IsAuthorized(string? authorizationHeader)
        {
            const string prefix = "Bearer ";
            if (authorizationHeader == null || !authorizationHeader.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            lock (_gate)
            {
                return _tokens.TryGetValue(authorizationHeader[prefix.Length..].Trim(), out var till) && till > DateTime.Now;
            }
        }

        public List<JsonSerialSoldInfo> GetSerials()
        {
            lock (_gate)
            {
                return _serials.ToList();
            }
        }

        /// <summary>Serials with UpdatedDate after since (all when null), by UpdatedDate then ItemSerialId.</summary>
        public List<JsonSerialSoldInfo> ChangedSince(DateTime? since)
        {
            since = ToSyncZone(since);
            lock (_gate)
            {
                return _serials.Where(s => since == null || s.UpdatedDate > since)
                    .OrderBy(s => s.UpdatedDate).ThenBy(s => s.ItemSerialId).ToList();
            }
        }

        public int CountInRange(long startId, long lastId)
        {
            lock (_gate)
            {
                return _serials.Count(s => s.ItemSerialId >= startId && s.ItemSerialId <= lastId);
            }
        }

        /// <summary>
        /// Sets IsSold on each known EPC and stamps it with a fresh, unique UpdatedDate so the next
        /// sync brings it down. Returns how many serials changed and the EPCs not found.
        /// </summary>
        public (int Marked, List<string> Unknown) MarkSold(IEnumerable<string?> epcs, bool sold = true)
        {
            var unknown = new List<string>();
            int marked = 0;
            lock (_gate)
            {
                foreach (var epc in epcs.Where(e => !string.IsNullOrWhiteSpace(e)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    int i = _serials.FindIndex(s => string.Equals(s.Epc, epc, StringComparison.OrdinalIgnoreCase));
                    if (i < 0)
                    {
                        unknown.Add(epc!);
                        continue;
                    }
                    _serials[i] = Copy(_serials[i], sold, NextStamp());
                    marked++;
                }
            }
            return (marked, unknown);
        }

        public List<PelvilixJsonPOSDetail_V2> GetPendingPos()
        {
            lock (_gate)
            {
                return _pendingPos.ToList();
            }
        }

        /// <summary>
        /// Applies a POS transaction: its EPCs become sold (unsold for a return) and the POSId's
        /// pending lines are removed. Fails when the POSId has no pending lines.
        /// </summary>
        public (bool Success, string Message) ApplyPosTransaction(PelvilixJsonPOSUpdate update)
        {
            lock (_gate)
            {
                int removed = _pendingPos.RemoveAll(p => string.Equals(p.PosId, update.POSId, StringComparison.OrdinalIgnoreCase));
                if (removed == 0)
                {
                    return (false, $"POS {update.POSId} has no pending lines");
                }
                var (marked, unknown) = MarkSold((update.Details ?? new()).Select(d => d.EPC), !update.IsReturn);
                var message = $"POS {update.POSId}: {removed} line(s) closed, {marked} serial(s) marked {(update.IsReturn ? "unsold" : "sold")}";
                return (true, unknown.Count == 0 ? message : $"{message}; unknown EPC(s): {string.Join(", ", unknown)}");
            }
        }

        /// <summary>Keeps each reader's and each antenna's last reported status, by ReaderId and AntNo.</summary>
        public int UpdateReaderStatus(RfidReaderStatusPost post)
        {
            lock (_gate)
            {
                foreach (var reader in post.Readers ?? new())
                {
                    var antennas = _readerStatuses.TryGetValue(reader.ReaderId, out var old)
                        ? old.Antennas.ToDictionary(a => a.AntNo) : new Dictionary<int, RfidAntennaStatus>();
                    foreach (var ant in reader.Antennas ?? new())
                    {
                        antennas[ant.AntNo] = new RfidAntennaStatus { AntNo = ant.AntNo, IsOnline = ant.IsOnline };
                    }
                    _readerStatuses[reader.ReaderId] = new RfidReaderStatus
                    {
                        ReaderId = reader.ReaderId, IsOnline = reader.IsOnline, Antennas = antennas.Values.OrderBy(a => a.AntNo).ToList()
                    };
                }
                return post.Readers?.Count ?? 0;
            }
        }

        public List<RfidReaderStatus> GetReaderStatuses()
        {
            lock (_gate)
            {
                return _readerStatuses.Values.OrderBy(r => r.ReaderId).ToList();
            }
        }

        public void AddAlarmLogs(IEnumerable<JsonSerialInfo> logs)
        {
            lock (_gate)
            {
                _alarmLogs.AddRange(logs);
            }
        }

        /// <summary>Alarm records posted to UpdateAntiTheftLoggingMySql (warehouse server).</summary>
        public List<JsonSerialInfo> GetAlarmLogs()
        {
            lock (_gate)
            {
                return _alarmLogs.ToList();
            }
        }

        public void AddLocalAlarmLog(PelvilixJsonAntiTheftLoggingUpdate log)
        {
            lock (_gate)
            {
                _localAlarmLogs.Add(log);
            }
        }

        /// <summary>Alarm records posted to UpdateAntiTheftLogging (store's local API).</summary>
        public List<PelvilixJsonAntiTheftLoggingUpdate> GetLocalAlarmLogs()
        {
            lock (_gate)
            {
                return _localAlarmLogs.ToList();
            }
        }

        public int AddRawReads(JsonPosting posting)
        {
            var now = DateTime.Now;
            lock (_gate)
            {
                _rawReads.AddRange((posting.Serials ?? new()).Select(s => new RawRead(posting.StoreCode, s.Epc, s.PosId, now)));
                return posting.Serials?.Count ?? 0;
            }
        }

        public List<RawRead> GetRawReads()
        {
            lock (_gate)
            {
                return _rawReads.ToList();
            }
        }

        // Whole milliseconds, SyncZone wall-clock and unspecified like the seed's dates, and always
        // later than every date so far, so keyset paging by timestamp never ties. Called under the lock.
        private DateTime NextStamp()
        {
            var now = TimeZoneInfo.ConvertTime(DateTime.UtcNow, SyncZone);
            now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Unspecified);
            _lastStamp = now > _lastStamp ? now : _lastStamp.AddMilliseconds(1);
            return _lastStamp;
        }

        private static JsonSerialSoldInfo Copy(JsonSerialSoldInfo s, bool isSold, DateTime? updatedDate)
        {
            return new JsonSerialSoldInfo
            {
                ItemSerialId = s.ItemSerialId, Epc = s.Epc, ItemMasterCode = s.ItemMasterCode, ItemUomCode = s.ItemUomCode,
                WarehouseCode = s.WarehouseCode, ItemBrandId = s.ItemBrandId, IsReceived = s.IsReceived, IsSold = isSold,
                UpdatedDate = updatedDate
            };
        }
    }
}
