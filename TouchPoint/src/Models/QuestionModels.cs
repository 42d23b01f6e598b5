using System;
using System.Collections.Generic;

namespace TouchPoint.Models
{
    /// <summary>
    /// A survey question, or a question of the help request series. resp_type_id is the kind of
    /// answer: 1 numeric, 2 one to ten, 4 text, 5 yes/no, 6 single choice, 8 statement, 9 multiple
    /// choice. question_type names the vital a numeric answer feeds ("weight", "bgm", ...) and is ""
    /// for other questions. all_questions_answered is true once the survey has no question left.
    /// </summary>
    public class JALTETORQuestion
    {
        public int error_code { get; set; }
        public int question_id { get; set; }
        public int schedule_id { get; set; }
        public string question { get; set; } = "";
        public string question_html { get; set; } = "";
        public string question_type { get; set; } = "";
        public int resp_type_id { get; set; }
        public bool? all_questions_answered { get; set; }
        public IEnumerable<MultiChoiceOption> multiple_choice_options { get; set; } = new List<MultiChoiceOption>();
        public List<ExpectedResponse> ExpectedResponses { get; set; } = new List<ExpectedResponse>();
        /// <summary>
        /// Filled in by the help request page: the chosen prompt (or the typed text) and the id of
        /// the chosen response.
        /// </summary>
        public string Answer { get; set; }
        public string MultipleChoiceValue { get; set; }
    }

    /// <summary>
    /// The answer to one survey question. result_value is "yes"/"no", a number, text, or the chosen
    /// options each followed by ';'.
    /// </summary>
    public class JALTETORQuestionResult
    {
        public int question_id { get; set; }
        public int schedule_id { get; set; }
        public string result_value { get; set; }
        public DateTime result_date { get; set; }
    }

    public class MultiChoiceOption
    {
        public string text { get; set; }
    }

    /// <summary>
    /// One choice of a help request question.
    /// </summary>
    public class ExpectedResponse
    {
        public int ID { get; set; }
        public string Prompt { get; set; }
    }

    /// <summary>
    /// The help request series: its Type, Reason and Description questions.
    /// </summary>
    public class RequestContactResponse
    {
        public int error_code { get; set; }
        public string message { get; set; }
        public List<JALTETORQuestion> Questions { get; set; } = new List<JALTETORQuestion>();
    }

    /// <summary>
    /// A filled-in help request.
    /// </summary>
    public class ProviderContactRequest
    {
        public int provider_id { get; set; }
        public int patient_id { get; set; }
        public string deviceappid { get; set; }
        public List<JALTETORQuestion> Questions { get; set; }
        public string AccountName { get; set; }
    }

    /// <summary>
    /// result holds "Success" when the request was taken.
    /// </summary>
    public class ProviderContactResponse
    {
        public string result { get; set; } = "";
        public int error_code { get; set; }
        public string message { get; set; }
    }
}
