/*
 * Defines plain data shapes exchanged with the service: a generic response with result, error code
 * and message, a question reading, video subscribe and unsubscribe requests, an equipment request,
 * and a request carrying sampled signal data. The classes hold only auto-properties, so
 * Newtonsoft.Json by default uses each property name, with its mixed casing, as the JSON key.
 */
using System;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
//references 
using TouchPoint.Models;
using Xamarin.Essentials;

namespace TouchPoint.Services
{
    //generic object used for all POST responses
    public class APIResponse
    {
        public string result { get; set; }
        public int error_code { get; set; }
        public string message { get; set; }
    }

    //Reading data of a question
    public class ReadingFormat
    {
        public string account_name { get; set; }
        public string device_id { get; set; }
        /// <summary>
        /// These ids are nullable, so a reading can omit a schedule or question, and it serializes
        /// as null rather than 0.
        /// </summary>
        public int? schedule_id { get; set; }
        public int? question_id { get; set; }
        public string question_type { get; set; }
        public string result_value { get; set; }
        /// <summary>
        /// The date travels as a string, so the caller decides its format.
        /// </summary>
        public string result_date { get; set; }
        public string reading_input_type { get; set; }
    }

    public class VideoSubscribeRequest
    {
        public int patID { get; set; }
        public int provID { get; set; }
        public int SchedID { get; set; }
    }

    public class VideoUnSubscribeRequest
    {
        public int patID { get; set; }
        public string vidSession { get; set; }
    }

    public class EquipmentRequest
    {
        public int alert_id { get; set; }
        public int request_type { get; set; }
        public int biodevice_type { get; set; }
        public string deviceID { get; set; }
        public string secondaryID { get; set; }
        public string manufacturer { get; set; }
        public string modelNumber { get; set; }
        public string AccountName { get; set; }
    }

    public class CardioCommRequest
    {

        public string SerialNumber { get; set; }
        /// <summary>
        /// Being a DateTime, this serializes by default as an ISO 8601 string.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public int SamplingRate { get; set; }
        public int ADCZero { get; set; }
        public int ADCGain { get; set; }
        public int EcgReviewOptionID { get; set; }
        public string ReportID { get; set; }
        public string TelemedPatientID { get; set; }
        public string DataFormat { get; set; }
        /// <summary>
        /// The samples travel as a single string whose encoding is named by DataFormat.
        /// </summary>
        public string Data { get; set; }
    }

}
