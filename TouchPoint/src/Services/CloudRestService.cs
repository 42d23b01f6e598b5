using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TouchPoint.DBModels;
using TouchPoint.Models;
using Xamarin.Essentials;

namespace TouchPoint.Services
{
    /// <summary>
    /// The app's calls to the care service. The base address is the "CoreURL" preference that the
    /// sign-in sets, or the environment variable TOUCHPOINT_CORE_URL when that is set. Every call
    /// but the sign-in sends the bearer token kept under App.Cloud_Key; when that is empty a new
    /// one is asked for with the stored account name and app id. A call that fails returns a
    /// response with a non-zero error_code (FailedCall) instead of throwing.
    /// </summary>
    public class CloudRestService
    {
        public const int FailedCall = -1;
        private static readonly HttpClient client = new HttpClient();

        public CloudRestService()
        {
        }

        public async Task<LoginResponse> JALTETORLogin(LoginCredentials credentials)
        {
            var response = await Send<LoginResponse>(HttpMethod.Post, "api/Login", credentials, false);
            if (response == null)
            {
                return new LoginResponse() { error_code = FailedCall };
            }
            if (response.error_code == 0)
            {
                Preferences.Set(App.Cloud_Key, response.access_token);
            }
            return response;
        }

        public async Task<VucaResponse> GetVucaData()
        {
            return await Send<VucaResponse>(HttpMethod.Get, "api/VucaData", null)
                ?? new VucaResponse() { error_code = FailedCall };
        }

        /// <summary>
        /// The address of the education viewer, with its query string; "" when the call fails.
        /// </summary>
        public async Task<string> GetVucaUrl()
        {
            return await Send<string>(HttpMethod.Get, "api/VucaUrl", null) ?? "";
        }

        /// <summary>
        /// When the call fails PatientSchedule stays null, so the caller keeps its stored touch points.
        /// </summary>
        public async Task<ScheduleResponse> JALTETORSchedule(JALTETORScheduleRequest request)
        {
            return await Send<ScheduleResponse>(HttpMethod.Post, "api/Schedule", request)
                ?? new ScheduleResponse() { error_code = FailedCall };
        }

        /// <summary>
        /// Joins the video session of a scheduled touch point or of a conference.
        /// </summary>
        public async Task<TokBoxVidSession> VideoChatSubscribe(int schedOrConfId)
        {
            var request = new VideoSubscribeRequest()
            {
                patID = await StoredInt("patient_id"),
                provID = await StoredInt("provider_id"),
                SchedID = schedOrConfId
            };
            return await Send<TokBoxVidSession>(HttpMethod.Post, "api/VideoSubscribe", request)
                ?? new TokBoxVidSession() { error_code = FailedCall };
        }

        public async Task VideoChatUnSubscribe(string vidSession)
        {
            var request = new VideoUnSubscribeRequest() { patID = await StoredInt("patient_id"), vidSession = vidSession };
            await Send<APIResponse>(HttpMethod.Post, "api/VideoUnSubscribe", request);
        }

        /// <summary>
        /// Sends a reading as one ReadingFormat per value, under the question_type codes the surveys
        /// use. error_code is 0 only when every value was taken.
        /// </summary>
        public async Task<APIResponse> Add(IDeviceReading reading)
        {
            var values = new List<KeyValuePair<string, double>>();
            if (reading is WeightScaleReading weight)
            {
                values.Add(new KeyValuePair<string, double>("weight", weight.Weight));
            }
            else if (reading is BloodGlucoseReading glucose)
            {
                values.Add(new KeyValuePair<string, double>("bgm", glucose.Reading));
            }
            else if (reading is BloodPressureReading pressure)
            {
                values.Add(new KeyValuePair<string, double>("systolic", pressure.SystolicReading));
                values.Add(new KeyValuePair<string, double>("diastolic", pressure.DiastolicReading));
                values.Add(new KeyValuePair<string, double>("bpm", pressure.HeartRateReading));
            }
            else if (reading is PulseOxReading pulseOx)
            {
                values.Add(new KeyValuePair<string, double>("oxysat", pulseOx.OxygenLevel));
                values.Add(new KeyValuePair<string, double>("bpmpo", pulseOx.HeartRate));
            }
            else if (reading is TemperatureReading temperature)
            {
                values.Add(new KeyValuePair<string, double>("temp", temperature.Temperature));
            }
            else
            {
                return new APIResponse() { result = "", error_code = FailedCall, message = "Unknown reading" };
            }

            string accountName = await SecureStorage.GetAsync("account_name");
            string appId = await SecureStorage.GetAsync("app_id");
            foreach (var value in values)
            {
                var format = new ReadingFormat()
                {
                    account_name = accountName,
                    device_id = appId,
                    question_type = value.Key,
                    result_value = value.Value.ToString(CultureInfo.InvariantCulture),
                    result_date = reading.DateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                    reading_input_type = reading.ReadingInputType.ToString()
                };
                var response = await AddReading(format);
                if (response.error_code != 0)
                {
                    return response;
                }
            }
            return new APIResponse() { result = "Success", error_code = 0, message = "" };
        }

        public async Task<APIResponse> AddReading(ReadingFormat reading)
        {
            return await Send<APIResponse>(HttpMethod.Post, "api/AddReading", reading)
                ?? new APIResponse() { result = "", error_code = FailedCall, message = "" };
        }

        public async Task<JALTETORResponse> AddBioDevice(BioDeviceRequest request)
        {
            return await Send<JALTETORResponse>(HttpMethod.Post, "api/BioDevice", request)
                ?? new JALTETORResponse() { error_code = FailedCall };
        }

        public async Task<EquipmentResponse> GetProviderEquipmentList(EquipmentRequest request)
        {
            return await Send<EquipmentResponse>(HttpMethod.Post, "api/ProviderEquipment", request)
                ?? new EquipmentResponse() { error_code = FailedCall };
        }

        /// <summary>
        /// The first unanswered question of the schedule's survey. When the call fails,
        /// all_questions_answered is false and the question is empty (resp_type_id 0).
        /// </summary>
        public async Task<JALTETORQuestion> GetNextQuestion(int scheduleId, int providerId)
        {
            return await Send<JALTETORQuestion>(HttpMethod.Get, "api/NextQuestion?scheduleId=" + scheduleId + "&providerId=" + providerId, null)
                ?? new JALTETORQuestion() { error_code = FailedCall, schedule_id = scheduleId, all_questions_answered = false };
        }

        public async Task SubmitQuestionAnswer(JALTETORQuestionResult result)
        {
            await Send<APIResponse>(HttpMethod.Post, "api/Answer", result);
        }

        public async Task<RequestContactResponse> GetProviderRequestSeries(JALTETORScheduleRequest request)
        {
            return await Send<RequestContactResponse>(HttpMethod.Post, "api/ProviderRequestSeries", request)
                ?? new RequestContactResponse() { error_code = FailedCall };
        }

        public async Task<ProviderContactResponse> SubmitProviderContactRequest(ProviderContactRequest request)
        {
            return await Send<ProviderContactResponse>(HttpMethod.Post, "api/ProviderContactRequest", request)
                ?? new ProviderContactResponse() { error_code = FailedCall };
        }

        public async Task<JALTETORResponse> UpdateRegPNS(PNSReg registration)
        {
            return await Send<JALTETORResponse>(HttpMethod.Post, "api/RegisterPNS", registration)
                ?? new JALTETORResponse() { error_code = FailedCall };
        }

        private static string BaseUrl()
        {
            string url = Environment.GetEnvironmentVariable("TOUCHPOINT_CORE_URL");
            return string.IsNullOrEmpty(url) ? Preferences.Get("CoreURL", "") : url;
        }

        private static async Task<int> StoredInt(string key)
        {
            int.TryParse(await SecureStorage.GetAsync(key), out int value);
            return value;
        }

        /// <summary>
        /// The stored bearer token; when there is none, a new one for the stored account name and
        /// app id (null if that fails).
        /// </summary>
        private async Task<string> Token()
        {
            string token = Preferences.Get(App.Cloud_Key, "");
            if (token != "")
            {
                return token;
            }
            var request = new LoginCredentials()
            {
                account_name = await SecureStorage.GetAsync("account_name"),
                deviceappid = await SecureStorage.GetAsync("app_id")
            };
            var response = await Send<TokenResponse>(HttpMethod.Post, "api/Token", request, false);
            if (response == null || response.error_code != 0)
            {
                return null;
            }
            Preferences.Set(App.Cloud_Key, response.access_token);
            return response.access_token;
        }

        /// <summary>
        /// Sends body as JSON and reads the answer as T. Returns null when the call fails: no
        /// answer, a status other than 2xx, or an answer that is not T's JSON.
        /// </summary>
        private async Task<T> Send<T>(HttpMethod method, string route, object body, bool authorized = true) where T : class
        {
            try
            {
                var request = new HttpRequestMessage(method, BaseUrl().TrimEnd('/') + "/" + route);
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                if (authorized)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await Token());
                }
                using (var response = await client.SendAsync(request))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.Error.WriteLine("CloudRestService: " + route + " answered " + (int)response.StatusCode);
                        return null;
                    }
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("CloudRestService: " + route + " failed: " + ex.Message);
                return null;
            }
        }
    }
}
