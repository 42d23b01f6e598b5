// A stand-in for the app's care service, written for this project: its routes. Request and
// response property names are those of the app's models (TouchPoint.Models and the DTOs in
// TouchPointAPIClient.cs). Every route but /api/Login, /api/Token and /vuca needs the bearer
// token from one of the first two, and answers 401 without it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace CareServer
{
    public partial class CareService
    {
        static readonly object Success = new { result = "Success", error_code = 0, message = "" };

        static object Failure(int code, string message)
        {
            return new { result = "", error_code = code, message };
        }

        void MapRoutes(WebApplication app)
        {
            app.MapPost("/api/Login", ([FromBody] JsonElement body) => Results.Json(Login(body)));
            app.MapPost("/api/Token", ([FromBody] JsonElement body) => Results.Json(Token(body)));
            Get(app, "/api/VucaData", (signin, context) => new { error_code = 0, message = "", Data = data.Vuca });
            Get(app, "/api/VucaUrl", (signin, context) => VucaUrl(context));
            app.MapGet("/vuca", (HttpContext context) => Vuca(context));
            Post(app, "/api/Schedule", (signin, body) => new { error_code = 0, message = "", PatientSchedule = ScheduleOf(signin.User) });
            Post(app, "/api/VideoSubscribe", VideoSubscribe);
            Post(app, "/api/VideoUnSubscribe", VideoUnSubscribe);
            Post(app, "/api/AddReading", AddReading);
            Post(app, "/api/BioDevice", BioDevice);
            Post(app, "/api/ProviderEquipment", ProviderEquipment);
            Get(app, "/api/NextQuestion", (signin, context) => NextQuestion(signin, context));
            Post(app, "/api/Answer", Answer);
            Post(app, "/api/ProviderRequestSeries", (signin, body) => new { error_code = 0, message = "", Questions = data.HelpRequestSeries });
            Post(app, "/api/ProviderContactRequest", ProviderContactRequest);
            Post(app, "/api/RegisterPNS", RegisterPNS);
        }

        void Post(WebApplication app, string route, Func<Signin, JsonElement, object> handler)
        {
            app.MapPost(route, (HttpContext context, [FromBody] JsonElement body) =>
            {
                var signin = Authorized(context);
                return signin == null ? Results.Unauthorized() : Results.Json(handler(signin, body));
            });
        }

        void Get(WebApplication app, string route, Func<Signin, HttpContext, object> handler)
        {
            app.MapGet(route, (HttpContext context) =>
            {
                var signin = Authorized(context);
                return signin == null ? Results.Unauthorized() : Results.Json(handler(signin, context));
            });
        }

        object Login(JsonElement body)
        {
            string accountName = Str(body, "account_name");
            string userName = Str(body, "userName");
            string appId = Str(body, "deviceappid");
            var account = data.Accounts.FirstOrDefault(a => string.Equals(a.Name, accountName, StringComparison.OrdinalIgnoreCase));
            var user = account?.Users.FirstOrDefault(u => u.UserName == userName && u.Password == Str(body, "password"));
            if (user == null)
            {
                Write("LOGIN rejected", ("account", accountName), ("user", userName), ("app", appId));
                return new { error_code = 1, message = "Invalid account, user name or password", PatientSchedule = new object[0] };
            }
            var signin = new Signin() { Account = account, User = user };
            if (!string.IsNullOrEmpty(appId))
            {
                lock (sync)
                {
                    signins[account.Name.ToLowerInvariant() + "|" + appId] = signin;
                }
            }
            Write("LOGIN ok", ("account", account.Name), ("user", user.UserName), ("patient", user.PatientID), ("app", appId));
            string pushToken = Str(body, "pushtoken");
            if (!string.IsNullOrEmpty(pushToken))
            {
                Write("STORED push", ("patient", user.PatientID), ("user", user.UserID), ("type", Str(body, "pnstype")), ("token", pushToken), ("install", appId));
            }
            return new
            {
                error_code = 0,
                message = "",
                access_token = IssueToken(signin),
                userData = new { user.FirstName, user.LastName, user.UserID, user.ProviderID, user.PatientID, user.ProviderName },
                account.AppLogoToUse,
                account.AppProviderName,
                PatientSchedule = ScheduleOf(user)
            };
        }

        // A token only for an app id that signed in to the account.
        object Token(JsonElement body)
        {
            string accountName = Str(body, "account_name") ?? "";
            string appId = Str(body, "deviceappid");
            Signin signin;
            lock (sync)
            {
                signins.TryGetValue(accountName.ToLowerInvariant() + "|" + appId, out signin);
            }
            if (signin == null)
            {
                Write("TOKEN refused", ("account", accountName), ("app", appId));
                return new { error_code = 1, message = "This app has not signed in to the account", access_token = (string)null };
            }
            Write("TOKEN issued", ("account", signin.Account.Name), ("user", signin.User.UserName), ("app", appId));
            return new { error_code = 0, message = "", access_token = IssueToken(signin) };
        }

        // The user's touch points that are not completed, dated today (local time, no zone).
        List<object> ScheduleOf(PatientUser user)
        {
            var schedule = new List<object>();
            foreach (var item in user.Schedule)
            {
                lock (sync)
                {
                    if (completed.Contains(item.ID))
                    {
                        continue;
                    }
                }
                var day = DateTime.Today.AddDays(item.DaysFromToday);
                schedule.Add(new
                {
                    item.ID,
                    item.TouchPointName,
                    item.SeriesName,
                    ScheduledDate = (day + TimeSpan.Parse(item.Time)).ToString("yyyy-MM-ddTHH:mm:ss"),
                    item.TaskID,
                    CurrentStatus = 0,
                    IsActive = true,
                    CreateDateTime = day.ToString("yyyy-MM-ddTHH:mm:ss")
                });
            }
            return schedule;
        }

        // The education viewer's address on this service, with a token of its own.
        object VucaUrl(HttpContext context)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (sync)
            {
                vucaTokens.Add(token);
            }
            return "http://" + context.Request.Host + "/vuca?token=" + token;
        }

        IResult Vuca(HttpContext context)
        {
            bool known;
            lock (sync)
            {
                known = vucaTokens.Contains(context.Request.Query["token"].ToString());
            }
            if (!known)
            {
                return Results.Unauthorized();
            }
            var query = context.Request.Query.Where(q => q.Key != "token").Select(q => q.Key + "=" + q.Value);
            return Results.Text("Education item: " + string.Join(" ", query));
        }

        object VideoSubscribe(Signin signin, JsonElement body)
        {
            int schedId = Int(body, "SchedID");
            if (schedId <= 0)
            {
                return new { error_code = 2, message = "No visit or conference id", vidToken = "", vidSession = "" };
            }
            string session = "session-" + Guid.NewGuid().ToString("N");
            lock (sync)
            {
                videoSessions[session] = new VideoSession() { PatientID = signin.User.PatientID, SchedID = schedId, Active = true };
            }
            Write("STORED video-session", ("session", session), ("schedule", schedId), ("patient", signin.User.PatientID));
            return new { error_code = 0, message = "", vidToken = Guid.NewGuid().ToString("N"), vidSession = session };
        }

        object VideoUnSubscribe(Signin signin, JsonElement body)
        {
            string session = Str(body, "vidSession") ?? "";
            lock (sync)
            {
                if (!videoSessions.TryGetValue(session, out var video) || !video.Active || video.PatientID != signin.User.PatientID)
                {
                    return Failure(2, "No such video session");
                }
                video.Active = false;
            }
            Write("STORED video-end", ("session", session), ("patient", signin.User.PatientID));
            return Success;
        }

        object AddReading(Signin signin, JsonElement body)
        {
            if (string.IsNullOrEmpty(Str(body, "question_type")) || string.IsNullOrEmpty(Str(body, "result_value")))
            {
                return Failure(2, "A reading needs question_type and result_value");
            }
            Write("STORED reading", ("patient", signin.User.PatientID), ("type", Str(body, "question_type")),
                ("value", Str(body, "result_value")), ("date", Str(body, "result_date")), ("input", Str(body, "reading_input_type")),
                ("device", Str(body, "device_id")));
            return Success;
        }

        // Action 1 adds a paired device, action 2 removes it.
        object BioDevice(Signin signin, JsonElement body)
        {
            int action = Int(body, "biodevice_action");
            var device = new BioDevice()
            {
                biodevice_type = Int(body, "biodevice_type"),
                biodevice_manufacturer = Str(body, "biodevice_manufacturer"),
                biodevice_modelnumber = Str(body, "biodevice_modelnumber"),
                biodevice_id = Str(body, "biodevice_id")
            };
            if (action != 1 && action != 2)
            {
                return Failure(2, "Unknown biodevice_action");
            }
            lock (sync)
            {
                if (!devices.TryGetValue(signin.User.PatientID, out var list))
                {
                    devices[signin.User.PatientID] = list = new List<BioDevice>();
                }
                if (action == 1)
                {
                    list.Add(device);
                }
                else
                {
                    list.RemoveAll(d => d.biodevice_type == device.biodevice_type && d.biodevice_id == device.biodevice_id);
                }
            }
            Write("STORED biodevice", ("patient", signin.User.PatientID), ("action", action == 1 ? "add" : "remove"),
                ("type", device.biodevice_type), ("manufacturer", device.biodevice_manufacturer),
                ("model", device.biodevice_modelnumber), ("id", device.biodevice_id));
            return Success;
        }

        object ProviderEquipment(Signin signin, JsonElement body)
        {
            lock (sync)
            {
                devices.TryGetValue(signin.User.PatientID, out var list);
                return new { error_code = 0, message = "", Equipment = (list ?? new List<BioDevice>()).ToList() };
            }
        }

        // The survey of one of the user's survey touch points, or null.
        List<SurveyQuestion> SurveyOf(PatientUser user, int scheduleId)
        {
            var item = user.Schedule.FirstOrDefault(s => s.ID == scheduleId && s.TaskID == 10);
            return item != null && item.Survey != null && data.Surveys.TryGetValue(item.Survey, out var survey) ? survey : null;
        }

        // The first unanswered question, or all_questions_answered when there is none left.
        object NextQuestion(Signin signin, HttpContext context)
        {
            int.TryParse(context.Request.Query["scheduleId"], out int scheduleId);
            var survey = SurveyOf(signin.User, scheduleId);
            SurveyQuestion next = null;
            if (survey != null)
            {
                lock (sync)
                {
                    answers.TryGetValue(scheduleId, out var answered);
                    next = survey.FirstOrDefault(q => answered == null || !answered.ContainsKey(q.question_id));
                }
            }
            return new
            {
                error_code = survey == null ? 2 : 0,
                message = survey == null ? "No survey for this schedule" : "",
                schedule_id = scheduleId,
                question_id = next?.question_id ?? 0,
                question = next?.question ?? "",
                question_html = next?.question_html ?? "",
                question_type = next?.question_type ?? "",
                resp_type_id = next?.resp_type_id ?? 0,
                multiple_choice_options = next?.multiple_choice_options ?? new List<ChoiceOption>(),
                all_questions_answered = survey != null && next == null
            };
        }

        // Stores the answer; the last one completes the touch point.
        object Answer(Signin signin, JsonElement body)
        {
            int scheduleId = Int(body, "schedule_id");
            int questionId = Int(body, "question_id");
            var survey = SurveyOf(signin.User, scheduleId);
            if (survey == null || !survey.Any(q => q.question_id == questionId))
            {
                return Failure(2, "No such question for this schedule");
            }
            bool nowCompleted;
            lock (sync)
            {
                if (!answers.TryGetValue(scheduleId, out var answered))
                {
                    answers[scheduleId] = answered = new Dictionary<int, string>();
                }
                answered[questionId] = Str(body, "result_value") ?? "";
                nowCompleted = survey.All(q => answered.ContainsKey(q.question_id)) && completed.Add(scheduleId);
            }
            Write("STORED answer", ("schedule", scheduleId), ("question", questionId), ("value", Str(body, "result_value")), ("date", Str(body, "result_date")));
            if (nowCompleted)
            {
                Write("STORED completed", ("schedule", scheduleId), ("patient", signin.User.PatientID));
            }
            return Success;
        }

        object ProviderContactRequest(Signin signin, JsonElement body)
        {
            if (!body.TryGetProperty("Questions", out var questions) || questions.ValueKind != JsonValueKind.Array)
            {
                return Failure(2, "A contact request needs its Questions");
            }
            var fields = new List<(string, object)> { ("patient", signin.User.PatientID) };
            foreach (var question in questions.EnumerateArray())
            {
                string answer = Str(question, "Answer");
                string choice = Str(question, "MultipleChoiceValue");
                fields.Add((Str(question, "question")?.Replace(" ", "_"), choice == null ? answer : answer + " (" + choice + ")"));
            }
            Write("STORED contact-request", fields.ToArray());
            return Success;
        }

        object RegisterPNS(Signin signin, JsonElement body)
        {
            Write("STORED push", ("patient", signin.User.PatientID), ("user", signin.User.UserID), ("type", Str(body, "PNSType")),
                ("token", Str(body, "Token")), ("install", Str(body, "InstallId")));
            return Success;
        }
    }
}
