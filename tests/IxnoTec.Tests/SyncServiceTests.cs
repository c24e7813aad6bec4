/*
 * Runs the static REST calls of SyncService against WarehouseServerApp hosted in-process. Through
 * IAsyncLifetime the server is rebuilt for each test, so every test starts from the same initial
 * data. The server binds a random loopback port for SyncService.RestClient and the fixed
 * localhost:8888 for calls that take no address, and asserts read what it stored through
 * WarehouseState. Most tests log in first and pass the token; several also check that a bad token
 * or a stopped server gives Success false rather than an exception. PageAll repeats the client's
 * paging loop, so counts and batching are checked together.
 */
using IxnoTec.Models;
using IxnoTec.Services;
using JsonDataClass.Mongo;
using JsonDataClass.Pelvilix;
using JsonDataClass.Sync;
using Microsoft.AspNetCore.Builder;
using RestSharp;
using WarehouseServer;
using Xunit;

namespace IxnoTec.Tests
{
    /// <summary>
    /// SyncService against the server stand-in, started for each test on loopback (the store's
    /// local API on its fixed port 8888 beside it), with SyncService.RestClient set the way
    /// LoginWindow.Login sets it.
    /// </summary>
    public class SyncServiceTests : IAsyncLifetime
    {
        /// <summary>
        /// Assigned in InitializeAsync, which xUnit calls before each test, so null! is never seen
        /// by a test.
        /// </summary>
        private WebApplication _server = null!;
        private int _port;
        /// <summary>
        /// Gives read access to what the server has recorded, so the tests can check the effect of
        /// each post.
        /// </summary>
        private WarehouseState State => _server.GetState();

        public async Task InitializeAsync()
        {
            // Port 0 picks a free port for the main API. 8888 is fixed because GetPosDetails_V2
            // and PostRfidRaw are given no host or port.
            _server = WarehouseServerApp.Build(new[] { "http://127.0.0.1:0", "http://localhost:8888" });
            await _server.StartAsync();
            _port = new Uri(_server.Urls.First(u => u.StartsWith("http://127.0.0.1:"))).Port;
            SyncService.RestClient = new RestClient(new RestClientOptions(new Uri(new UriBuilder()
            {
                Host = "127.0.0.1",
                Path = "Api",
                Port = _port,
                Scheme = "http"
            }.ToString()))
            {
                MaxTimeout = -1
            });
        }

        public async Task DisposeAsync()
        {
            // Disposing stops the host and frees port 8888 for the server of the next test.
            await _server.DisposeAsync();
        }

        private async Task<string> Login()
        {
            // Logs in with the account the server accepts and asserts success, so later failures
            // are not caused by authentication.
            var resp = await SyncService.ApiLogin("gate01", "Gate01!pass");
            Assert.True(resp.Success);
            return resp.AuthHeader.Token;
        }

        [Fact]
        public async Task LoginSucceedsAndAWrongPasswordIsRefused()
        {
            var resp = await SyncService.ApiLogin("gate01", "Gate01!pass");
            Assert.True(resp.Success);
            Assert.False(string.IsNullOrEmpty(resp.AuthHeader.Token));
            Assert.True(resp.AuthHeader.ValidTill > DateTime.Now);
            // Besides the token, the login response carries the warehouse code and the
            // auto-mark-sold flag.
            Assert.Equal(("ST01", true), (resp.AuthHeader.Warehouse, resp.AuthHeader.EnableAutoMarkSold));

            Assert.False((await SyncService.ApiLogin("gate01", "wrong")).Success);
        }

        [Fact]
        public async Task StationsAndSettingsComeDownWithTheTokenAndNotWithABadOne()
        {
            var token = await Login();

            var stations = SyncService.GetRfidStations(token);
            Assert.True(stations.Success);
            // int.Parse throws on a non-numeric string, so this asserts that every reader's Model
            // is a number.
            Assert.All(stations.Stations.SelectMany(s => s.ReaderList), r => int.Parse(r.Model));
            Assert.True(SyncService.GetRfidReaderSettings(null, token).Readers.Count > 0);
            Assert.True((await SyncService.GetVersion(token)).Success);

            // Each call given a bad token must return Success false, not throw.
            Assert.False(SyncService.GetRfidStations("bad").Success);
            Assert.False(SyncService.GetRfidReaderSettings(null, "bad").Success);
            Assert.False(SyncService.GetItemSerialsTotalCount(null, "bad").Success);
            Assert.False(SyncService.GetItemSerialsBySyncDate2(null, 10, null, "bad").Success);
        }

        /// <summary>
        /// The paging loop of SyncUserControl.PerformServerSync: batches after the last batch's
        /// timestamp until the last id is the count's EndId or a batch comes back short.
        /// </summary>
        private static List<List<JsonSerialSoldInfo>> PageAll(DateTime? syncTime, int batchSize, string token)
        {
            // The count's EndId is the highest serial id to be synced and serves as the loop's
            // stop marker.
            var count = SyncService.GetItemSerialsTotalCount(syncTime, token);
            Assert.True(count.Success);
            var batches = new List<List<JsonSerialSoldInfo>>();
            DateTime? lastBatchTimestamp = null;
            while (true)
            {
                var page = SyncService.GetItemSerialsBySyncDate2(syncTime, batchSize, lastBatchTimestamp, token);
                Assert.True(page.Success, page.Message);
                batches.Add(page.Serials);
                // The UpdatedDate of the last row in the batch is the cursor for the next request.
                lastBatchTimestamp = page.Serials.Select(x => x.UpdatedDate).LastOrDefault();
                // Stops when a batch ends on EndId or comes back short of batchSize.
                if (page.Serials.Select(x => x.ItemSerialId).LastOrDefault() == count.EndId || page.Serials.Count < batchSize)
                {
                    return batches;
                }
            }
        }

        [Fact]
        public async Task CountAndTimestampPagingDeliverEveryChangedSerialOnce()
        {
            var token = await Login();
            var count = SyncService.GetItemSerialsTotalCount(null, token);
            // The initial data has serials 1001 to 1036, which is 36 in all.
            Assert.Equal((1001, 1036), (count.StartId, count.EndId));
            Assert.Equal(new[] { 101, 102 }, count.ItemBrandIds);

            var batches = PageAll(null, 10, token);
            // 36 serials in batches of 10 come back as 10, 10, 10 and 6; the short last batch ends
            // the loop.
            Assert.Equal(new[] { 10, 10, 10, 6 }, batches.Select(b => b.Count));
            // The sorted ids must be exactly 1001 to 1036, so no serial is repeated or skipped
            // across batches.
            Assert.Equal(Enumerable.Range(1001, 36).Select(i => (long)i), batches.SelectMany(b => b).Select(s => s.ItemSerialId).Order());

            // With 12 per batch, 36 serials fill exactly three full batches. The loop can stop
            // after the third only because its last id equals EndId, not because the batch is
            // short.
            Assert.Equal(3, PageAll(null, 12, token).Count);
            // Only 5 serials changed after this date, so a batch size of 500 returns them all in
            // one short batch.
            Assert.Equal(5, PageAll(new DateTime(2024, 5, 1, 14, 0, 0), 500, token).Single().Count);
        }

        [Fact]
        public async Task PostedSoldSerialsComeDownSoldInTheNextSyncAndAlarmRecordsArePosted()
        {
            var token = await Login();
            // Converted as SyncUserControl.PerformServerSync converts the date it sends.
            var before = TimeZoneInfo.ConvertTime(DateTime.Now.AddSeconds(-1), TimeZoneInfo.FindSystemTimeZoneById("Singapore Standard Time"));
            var sold = new List<MarkSoldSerialModel>
            {
                new MarkSoldSerialModel { Epc = "303401010000000000001002", ItemMasterCode = "ITM101-01", Qty = 1, CreatedDate = DateTime.Now, PosId = "1" },
                new MarkSoldSerialModel { Epc = "303401020000000000001014", ItemMasterCode = "ITM102-01", Qty = 1, CreatedDate = DateTime.Now, PosId = "1" }
            };

            // The host and port are passed explicitly here, unlike the calls made through
            // RestClient.
            Assert.True(SyncService.UpdateItemSerialsMySql("127.0.0.1", _port, sold, token).Success);

            // A batch size of 1 forces one request per serial, so the timestamp cursor must carry
            // the sync from one sold serial to the next.
            var changed = PageAll(before, 1, token).SelectMany(b => b).ToList();
            Assert.Equal(new long[] { 1002, 1014 }, changed.Select(s => s.ItemSerialId).Order());
            Assert.All(changed, s => Assert.True(s.IsSold));
            // Posting the same list with a bad token must fail.
            Assert.False(SyncService.UpdateItemSerialsMySql("127.0.0.1", _port, sold, "bad").Success);

            var alarms = new List<AntiTheftLogModel>
            {
                new AntiTheftLogModel { Epc = "303401010000000000001003", StoreCode = "ST01", ReaderIdentifier = "2", IsAlarmTriggered = true, CreatedDate = DateTime.Now }
            };
            Assert.True(SyncService.UpdateAntiTheftLogMySql("127.0.0.1", _port, alarms, token).Success);
            var alarm = Assert.Single(State.GetAlarmLogs());
            // The server stores the reader identifier as PosId and the alarm flag as the text
            // "True" in Remark.
            Assert.Equal(("303401010000000000001003", "ST01", "2", "True"), (alarm.Epc, alarm.WarehouseCode, alarm.PosId, alarm.Remark));
        }

        [Fact]
        public async Task ReaderStatusIsPosted()
        {
            var token = await Login();
            var post = new RfidReaderStatusPost { SyncDate = DateTime.Now, CloudSyncDate = DateTime.Now };
            post.Readers.Add(new RfidReaderStatus
            {
                ReaderId = 2,
                IsOnline = true,
                Antennas = new List<RfidAntennaStatus> { new RfidAntennaStatus { AntNo = 1, IsOnline = true }, new RfidAntennaStatus { AntNo = 2, IsOnline = false } }
            });

            // The post must succeed and the server must store the reader together with each
            // antenna status in order.
            Assert.True(SyncService.UpdateRFIDReaderStatus(post, token).Success);

            var status = Assert.Single(State.GetReaderStatuses());
            Assert.Equal((2, true), (status.ReaderId, status.IsOnline));
            Assert.Equal(new[] { true, false }, status.Antennas.Select(a => a.IsOnline));
        }

        [Fact]
        public async Task PosDetailsThenOneUpdatePerPosEmptyThePendingList()
        {
            var token = await Login();
            // No token or address is passed; the call reaches the local API on port 8888.
            var details = await SyncService.GetPosDetails_V2();
            Assert.True(details.Success);
            Assert.Equal(5, details.Details.Count);

            // One update per PosId carries all of that POS's rows. Afterwards the pending list
            // must be empty and each EPC must be marked sold.
            foreach (var pos in details.Details.GroupBy(x => x.PosId))
            {
                var result = await SyncService.UpdatePOSTransaction(token, new PelvilixJsonPOSUpdate
                {
                    StoreCode = pos.First().StoreCode,
                    POSId = pos.Key,
                    Details = pos.Select(d => new POSUpdateDetails { ItemCode = d.ItemCode, Quantity = d.Quantity, EPC = d.EPC }).ToList()
                });
                Assert.True(result.Success, result.Message);
            }

            Assert.Empty((await SyncService.GetPosDetails_V2()).Details);
            Assert.All(details.Details, d => Assert.True(State.GetSerials().Single(s => s.Epc == d.EPC).IsSold));
        }

        [Fact]
        public void RawTagsArePostedToTheLocalApi()
        {
            // Only EPC and READER are set; the server must keep READER as the PosId of the raw
            // read.
            var tags = new List<TagModel> { new TagModel { EPC = "303401010000000000001001", READER = "1" } };

            var resp = SyncService.PostRfidRaw("ST01", tags);

            Assert.True(resp.Success, resp.Message);
            var read = Assert.Single(State.GetRawReads());
            Assert.Equal(("ST01", "303401010000000000001001", "1"), (read.StoreCode, read.Epc, read.PosId));
        }

        [Fact]
        public async Task WithTheServerStoppedCallsReturnFailureWithAMessage()
        {
            var token = await Login();
            // The token was issued while the server was up, so the failures below come from the
            // server being down, not from authentication.
            await _server.StopAsync();

            var login = await SyncService.ApiLogin("gate01", "Gate01!pass");
            Assert.False(login.Success);
            Assert.False(string.IsNullOrEmpty(login.Message));
            // Every call must return Success false with a non-empty message instead of throwing.
            var page = SyncService.GetItemSerialsBySyncDate2(null, 10, null, token);
            Assert.False(page.Success);
            Assert.False(string.IsNullOrWhiteSpace(page.Message));
            Assert.False(SyncService.UpdateRFIDReaderStatus(new RfidReaderStatusPost(), token).Success);
        }
    }
}
