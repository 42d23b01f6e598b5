// A stand-in for the app's care service, written for this project: the contents of its data
// file (caredata.json): accounts with their patient users and schedules, the surveys, the
// education items and the help request series. Property names are the file's keys.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CareServer
{
    public class CareData
    {
        public List<Account> Accounts { get; set; } = new List<Account>();
        // Survey name -> its questions in the order they are asked.
        public Dictionary<string, List<SurveyQuestion>> Surveys { get; set; } = new Dictionary<string, List<SurveyQuestion>>();
        public List<VucaItem> Vuca { get; set; } = new List<VucaItem>();
        public List<HelpQuestion> HelpRequestSeries { get; set; } = new List<HelpQuestion>();

        public static CareData Load(string path)
        {
            return JsonSerializer.Deserialize<CareData>(File.ReadAllText(path));
        }
    }

    public class Account
    {
        public string Name { get; set; }
        public int AppLogoToUse { get; set; }
        public string AppProviderName { get; set; }
        public List<PatientUser> Users { get; set; } = new List<PatientUser>();
    }

    public class PatientUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserID { get; set; }
        public int PatientID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int ProviderID { get; set; }
        public string ProviderName { get; set; }
        public List<ScheduleItem> Schedule { get; set; } = new List<ScheduleItem>();
    }

    // A touch point: TaskID 10 is a survey (Survey names it), 11 a video visit. Time is the time
    // of day ("HH:mm"); the day is today, or DaysFromToday later.
    public class ScheduleItem
    {
        public int ID { get; set; }
        public int TaskID { get; set; }
        public string SeriesName { get; set; }
        public string TouchPointName { get; set; }
        public string Time { get; set; }
        public int DaysFromToday { get; set; }
        public string Survey { get; set; }
    }

    public class SurveyQuestion
    {
        public int question_id { get; set; }
        public string question { get; set; }
        public string question_html { get; set; }
        public string question_type { get; set; } = "";
        public int resp_type_id { get; set; }
        public List<ChoiceOption> multiple_choice_options { get; set; } = new List<ChoiceOption>();
    }

    public class ChoiceOption
    {
        public string text { get; set; }
    }

    public class VucaItem
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string NDC9Formatted { get; set; }
        public int VucaVideoID { get; set; }
    }

    public class HelpQuestion
    {
        public string question { get; set; }
        public List<HelpResponse> ExpectedResponses { get; set; } = new List<HelpResponse>();
    }

    public class HelpResponse
    {
        public int ID { get; set; }
        public string Prompt { get; set; }
    }

    // A device the app reported as paired.
    public class BioDevice
    {
        public int biodevice_type { get; set; }
        public string biodevice_manufacturer { get; set; }
        public string biodevice_modelnumber { get; set; }
        public string biodevice_id { get; set; }
    }
}
