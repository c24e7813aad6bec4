/*
 * Static wrappers for a remote HTTP API. They cover login, version, RFID reader settings and
 * stations, item-serial sync, POS updates and anti-theft logging. Every method shares the static
 * RestClient, builds one request, optionally adds a bearer token, and executes it. On HTTP 200 the
 * body is deserialized into the method's response type, which replaces the default object. On any
 * other status or any exception, a default object is returned with Success set to false, so
 * callers check Success rather than catching. A few methods use absolute URLs instead of routes
 * relative to the client's base address.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using JsonDataClass;
using JsonDataClass.Mongo;
using JsonDataClass.Sync;
using JsonDataClass.Pelvilix;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace IxnoTec.Services
{
    public class SyncService
    {
        /// <summary>
        /// Shared by every method and never assigned in this class, so it must be set before the
        /// first call. If it is still null, the NullReferenceException is caught inside the method
        /// and returned as Success = false with the exception text.
        /// </summary>
        public static RestClient RestClient;

        /// <summary>
        /// Posts the credentials as a JSON body to the login route, with no Authorization header.
        /// On 200 the whole result, including Success and Message, comes from the server's JSON.
        /// </summary>
        public static async Task<JsonAuthResponse> ApiLogin(string username, string password)
        {
            var resp = new JsonAuthResponse();

            try
            {

                var request = new RestRequest("V3/Authenticate/Login", Method.Post);

                var body = new JsonAuth
                {
                    Username = username,
                    Password = password,
                };

                request.AddJsonBody(body);

                // Awaited, so the caller's thread is not blocked, unlike the synchronous Execute
                // calls used by most other methods here.
                var response = await RestClient.ExecuteAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {

                    // Case-insensitive matching lets camelCase JSON fields fill PascalCase
                    // properties. A body of just null would make this return null rather than a
                    // response object.
                    resp = JsonSerializer.Deserialize<JsonAuthResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    // RestSharp's ErrorMessage describes transport or client-side failures, so for
                    // a plain HTTP error status Message may be empty.
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }
            return resp;

        }

        /// <summary>
        /// Synchronous GET of reader configuration, authorized by the bearer token. Execute blocks
        /// the calling thread until the response or a failure arrives.
        /// </summary>
        public static JsonReaderCfgResponse GetRfidReaderSettings(DateTime? lastSyncDate, string token)
        {
            JsonReaderCfgResponse resp = new JsonReaderCfgResponse();

            try
            {
                var request = new RestRequest("V2/MarkSold/GetRfidReaderSettings", Method.Get);


                request.AddHeader("Authorization", $"Bearer {token}");

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonReaderCfgResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }
            return resp;

        }

        /// <summary>
        /// On failure only Success is cleared; Message keeps its default, so callers get no reason
        /// text from this method.
        /// </summary>
        public static async Task<JsonVersionResponse> GetVersion(string token)
        {
            var resp = new JsonVersionResponse();

            try
            {

                var request = new RestRequest("V3/Authenticate/GetVersion", Method.Get);

                request.AddHeader("Authorization", $"Bearer {token}");

                var response = await RestClient.ExecuteAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {

                    resp = JsonSerializer.Deserialize<JsonVersionResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
            }
            return resp;

        }

        /// <summary>
        /// Sends lastSyncDate as a request parameter in the form "yyyy-MM-dd HH:mm:ss": 24-hour
        /// clock, no fractional seconds and no offset. When lastSyncDate is null, the parameter is
        /// added with a null value instead of being left out.
        /// </summary>
        public static JsonBatchRangeResponse GetItemSerialRangeId(DateTime? lastSyncDate,string token)
        {
            var resp = new JsonBatchRangeResponse();

            try
            {
                var request = new RestRequest("V2/MarkSold/GetItemSerialRangeId", Method.Get);

                request.AddParameter("lastSyncDate", lastSyncDate.HasValue ? lastSyncDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null);
               
                request.AddHeader("Authorization", $"Bearer {token}");

                var response =  RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {

                    resp = JsonSerializer.Deserialize<JsonBatchRangeResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
            }
            return resp;

        }

        /// <summary>
        /// Both bounds are forwarded unchanged as request parameters. Nothing checks that startId
        /// is not greater than lastId, so any ordering rule is left to the server.
        /// </summary>
        public static JsonSerialInfoResponse  GetItemSerialsByRange(int startId, int lastId, string token)
        {
            var resp = new JsonSerialInfoResponse();

            try
            {
                var request = new RestRequest("V2/MarkSold/GetItemSerialsByRange", Method.Get);

                request.AddParameter("startId", startId);
                request.AddParameter("lastId", lastId);


                request.AddHeader("Authorization", $"Bearer {token}");

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonSerialInfoResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }
            return resp;

        }

        /// <summary>
        /// Logs the outgoing parameter, then runs a synchronous GET with the same date formatting
        /// as GetItemSerialRangeId.
        /// </summary>
        public static JsonSerialCountResponse GetItemSerialsTotalCount(DateTime? lastSyncDate, string token)
        {

            var resp = new JsonSerialCountResponse();

            try
            {

                // This route adds a Dorvanix segment that the other MarkSold routes above do not
                // have.
                var request = new RestRequest("V2/Dorvanix/MarkSold/GetItemSerialsTotalCount", Method.Get);

                request.AddParameter("lastSyncDate", lastSyncDate.HasValue ? lastSyncDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null);
                request.AddHeader("Authorization", $"Bearer {token}");

                // The log text uses the default DateTime formatting, not the wire format sent
                // above, so the logged and sent strings can differ. A null date logs as {
                // "lastSyncDate":"" }. In this file the second argument is true for outgoing
                // payloads and false for returned responses.
                LogHelper.LogIntegration($"{{ \"lastSyncDate\":\"{lastSyncDate}\" }}", true);

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {

                    resp = JsonSerializer.Deserialize<JsonSerialCountResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// Posts a JSON body of LastSyncDate, BatchSize and LastId. No paging state is kept between
        /// calls, so the caller supplies batchSize and lastId on each request.
        /// </summary>
        public static JsonSerialSoldInfoResponse GetItemSerialsBySyncDate(DateTime? lastSyncDate, int batchSize, long lastId, string token)
        {

            var resp = new JsonSerialSoldInfoResponse();

            try
            {


                var request = new RestRequest("V2/Dorvanix/MarkSold/GetItemSerialsBySyncDate", Method.Post);

                var reqInput = new JsonSerialSoldInfoPost
                {
                    LastSyncDate = lastSyncDate,
                    BatchSize = batchSize,
                    LastId = lastId
                };

                request.AddJsonBody(reqInput);

                // The logged text comes from Newtonsoft's serializer, while the body is serialized
                // by RestSharp, so property casing in the log may not match the bytes sent.
                LogHelper.LogIntegration(JsonConvert.SerializeObject(reqInput), true);

                request.AddHeader("Authorization", $"Bearer {token}");

                var response =  RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonSerialSoldInfoResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    // Content comes first so the server's own error body is kept. With an empty
                    // body and no transport error, Message is just a single space.
                    resp.Message = response.Content + " " + response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }
            return resp;

        }

        /// <summary>
        /// Same flow as GetItemSerialsBySyncDate, but the position is a timestamp in
        /// LastBatchTimestamp. LastId is not set, so it stays at its default in the posted body.
        /// </summary>
        public static JsonSerialSoldInfoResponse GetItemSerialsBySyncDate2(DateTime? lastSyncDate, int batchSize, DateTime? lastBatchTimestamp , string token)
        {

            var resp = new JsonSerialSoldInfoResponse();

            try
            {


                var request = new RestRequest("V2/Dorvanix/MarkSold/GetItemSerialsBySyncDate2", Method.Post);

                var reqInput = new JsonSerialSoldInfoPost
                {
                    LastSyncDate = lastSyncDate,
                    BatchSize = batchSize,
                    LastBatchTimestamp = lastBatchTimestamp
                };

                request.AddJsonBody(reqInput);

                LogHelper.LogIntegration(JsonConvert.SerializeObject(reqInput), true);

                request.AddHeader("Authorization", $"Bearer {token}");

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonSerialSoldInfoResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.Content + " " + response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }
            return resp;

        }

        /// <summary>
        /// Posts serials to an endpoint on a caller-given host and port instead of the client's
        /// base address. Both the request body and the final result are logged.
        /// </summary>
        public static JsonPostingResponse UpdateItemSerialsMySql(string host,int port,List<MarkSoldSerialModel> serials, string token)
        {

            var resp = new JsonPostingResponse();

            try
            {

                // UriBuilder puts in its default "/" path, so the root URL ends in a slash and the
                // relative path can simply be appended.
                var builder = new UriBuilder
                {
                    Host = host,
                    Port = port,
                };

                builder.Scheme = port == 443 ? "https" : "http";

                var path = "api/v2/dorvanix/marksold/UpdateItemSerialsMySql";

                // An absolute URL in the RestRequest overrides the shared client's base address
                // for this call only.
                var request = new RestRequest(builder.ToString() +path, Method.Post);

                var reqInput = new JsonPosting
                {
                    Serials = serials.Select(x => new JsonSerialInfo
                    {
                        Epc = x.Epc,
                        ItemMasterCode = x.ItemMasterCode,
                        Remark = x.Remark,
                        Qty = x.Qty,
                        CreatedDate = x.CreatedDate.Value,
                        PosId = x.PosId
                    }).ToList()
                };

                request.AddJsonBody(reqInput);

                LogHelper.LogIntegration(JsonConvert.SerializeObject(reqInput), true);


                request.AddHeader("Authorization", $"Bearer {token}");

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonPostingResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.Content + " " + response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                // The fixed text replaces the exception's message, so the real cause does not
                // appear in the result or in the response log below.
                resp.Message = "Exception occured";
            }

            // Runs after both success and failure paths, so every call logs its outcome with false
            // as the response flag.
            LogHelper.LogIntegration(JsonConvert.SerializeObject(resp), false);

            return resp;

        }

        /// <summary>
        /// GET of RFID stations with byWarehouse=true always added as a request parameter. Failure
        /// clears Success but leaves Message unset.
        /// </summary>
        public static RfidStationResp GetRfidStations(string token)
        {

            var resp = new RfidStationResp();

            try
            {
                var request = new RestRequest("V2/rfid/Reader/GetRFIDStations", Method.Get);


                request.AddHeader("Authorization", $"Bearer {token}");

                request.AddParameter("byWarehouse", true);

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<RfidStationResp>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
            }
            return resp;

        }

        /// <summary>
        /// Posts the caller's status object unchanged as the JSON body. The error path keeps both
        /// the server's body and RestSharp's error text.
        /// </summary>
        public static JsonPostingResponse UpdateRFIDReaderStatus(RfidReaderStatusPost postBody,string token)
        {

            var resp = new JsonPostingResponse();

            try
            {

                var request = new RestRequest("V2/rfid/Reader/UpdateRFIDReaderStatus", Method.Post);

                request.AddJsonBody(postBody);

                request.AddHeader("Authorization", $"Bearer {token}");

                var response =  RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonPostingResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.Content + " " + response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message ?? "";
            }

            return resp;

        }

        /// <summary>
        /// Sends no Authorization header at all, and the request is awaited.
        /// </summary>
        public static async Task<PelvilixJsonGetPOSResp_V2> GetPosDetails_V2()
        {

            var resp = new PelvilixJsonGetPOSResp_V2();

            try
            {

                var request = new RestRequest("V1/Pelvilix/POSUpdate/GetPOSDetails_V2", Method.Get);

                var response = await RestClient.ExecuteAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {

                    resp = JsonSerializer.Deserialize<PelvilixJsonGetPOSResp_V2>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }
            return resp;

        }

        /// <summary>
        /// Unlike most methods here, the token is the first parameter. The body is posted as given,
        /// and the call is awaited.
        /// </summary>
        public static async Task<JsonPostingResponse> UpdatePOSTransaction(string token,PelvilixJsonPOSUpdate postBody)
        {

            var resp = new JsonPostingResponse();

            try
            {

                var request = new RestRequest("V1/Pelvilix/POSUpdate/UpdatePOSTransaction_V2", Method.Post);

                request.AddJsonBody(postBody);

                request.AddHeader("Authorization", $"Bearer {token}");

                var response = await RestClient.ExecuteAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonPostingResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }

            return resp;

        }

        /// <summary>
        /// Posts raw tag reads to a fixed local endpoint on port 8888, which bypasses the shared
        /// client's base address.
        /// </summary>
        public static JsonPostingResponse PostRfidRaw(string storeCode,List<TagModel> tagList)
        {

            var resp = new JsonPostingResponse();

            try
            {

                var request = new RestRequest("http://localhost:8888/api/v2/marksold/postrfidraw", Method.Post);

                // Each tag contributes only its EPC and READER, mapped to Epc and PosId. StoreCode
                // is set once on the wrapper, not per serial.
                request.AddJsonBody(new JsonPosting
                {
                    Serials = tagList.Select(x => new JsonSerialInfo
                    {
                        Epc = x.EPC,
                        PosId = x.READER
                        
                    }).ToList(),
                    StoreCode = storeCode
                });

                // Authenticates with a fixed x-api-key header rather than a bearer token, so this
                // method takes no token parameter.
                request.AddHeader("x-api-key", "YOUR_API_KEY");

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonPostingResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    // Builds a multi-line message from status code, error message, status
                    // description and body, so a failed post can be diagnosed from Message alone.
                    resp.Message = "Status: " + response.StatusCode.ToString() + "\n"
                        + " Error: " + response.ErrorMessage + "\n"
                        + " Description: " + response.StatusDescription + "\n"
                        + " Content: " + response.Content;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }

            return resp;

        }

        /// <summary>
        /// Posts the anti-theft log body to the fixed local endpoint on port 8888, with no
        /// authentication header.
        /// </summary>
        public static async Task<JsonPostingResponse> UpdateAntiTheftLogging(PelvilixJsonAntiTheftLoggingUpdate postBody)
        {
            var resp = new JsonPostingResponse();

            try
            {

                var request = new RestRequest("http://localhost:8888/api/V1/Pelvilix/POSUpdate/UpdateAntiTheftLogging", Method.Post);

                request.AddJsonBody(postBody);

                var response = await RestClient.ExecuteAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonPostingResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = ex.Message;
            }

            return resp;

        }

        /// <summary>
        /// Same host, port and scheme rule as UpdateItemSerialsMySql: only port 443 gets https. The
        /// body is logged before sending and the result after.
        /// </summary>
        public static JsonPostingResponse UpdateAntiTheftLogMySql(string host, int port, List<AntiTheftLogModel> logs, string token)
        {

            var resp = new JsonPostingResponse();

            try
            {
                var builder = new UriBuilder
                {
                    Host = host,
                    Port = port,
                };

                builder.Scheme = port == 443 ? "https" : "http";

                var path = "api/V1/Pelvilix/POSUpdate/UpdateAntiTheftLoggingMySql";

                var request = new RestRequest(builder.ToString() + path, Method.Post);

                // Anti-theft fields are carried in the serial DTO. StoreCode goes into
                // WarehouseCode and ReaderIdentifier into PosId, and the ToString text of
                // IsAlarmTriggered becomes Remark.
                var reqInput = new JsonPosting
                {
                    Serials = logs.Select(x => new JsonSerialInfo
                    {
                        Epc = x.Epc,
                        WarehouseCode = x.StoreCode,
                        PosId = x.ReaderIdentifier,
                        Remark = x.IsAlarmTriggered.ToString(),
                        CreatedDate = x.CreatedDate,
                    }).ToList()
                };

                request.AddJsonBody(reqInput);

                LogHelper.LogIntegration(JsonConvert.SerializeObject(reqInput), true);


                request.AddHeader("Authorization", $"Bearer {token}");

                var response = RestClient.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    resp = JsonSerializer.Deserialize<JsonPostingResponse>(response.Content, new JsonSerializerOptions
                    { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    resp.Success = false;
                    resp.Message = response.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                resp.Success = false;
                // As in UpdateItemSerialsMySql, the exception detail is replaced by fixed text
                // before the result is logged.
                resp.Message = "Exception occured";
            }

            LogHelper.LogIntegration(JsonConvert.SerializeObject(resp), false);

            return resp;

        }

    }
}
