using System.Collections.Generic;
using TouchPoint.DBModels;

namespace TouchPoint.Models
{
    /// <summary>
    /// What the sign-in sends. Every property name is also its JSON key (Newtonsoft defaults).
    /// deviceappid is the install's app id; pnstype names the push service of pushtoken ("fcm").
    /// </summary>
    public class LoginCredentials
    {
        public string account_name { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string deviceappid { get; set; }
        public string deviceid { get; set; }
        public string pushtoken { get; set; }
        public string pnstype { get; set; }
    }

    /// <summary>
    /// The care service's answer to a sign-in. error_code 0 means accepted; access_token is the
    /// bearer token for the calls that follow.
    /// </summary>
    public class LoginResponse
    {
        public int error_code { get; set; }
        public string message { get; set; }
        public string access_token { get; set; }
        public UserData userData { get; set; }
        /// <summary>
        /// 0 shows the patient's provider name, 1 a fixed brand name, any other value AppProviderName.
        /// </summary>
        public int AppLogoToUse { get; set; }
        public string AppProviderName { get; set; }
        public List<TouchPointInstance> PatientSchedule { get; set; } = new List<TouchPointInstance>();
    }

    /// <summary>
    /// The signed-in patient. UserID is a string holding a number.
    /// </summary>
    public class UserData
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserID { get; set; }
        public int ProviderID { get; set; }
        public int PatientID { get; set; }
        public string ProviderName { get; set; }
    }

    /// <summary>
    /// A new bearer token, issued for an account and app id that signed in before.
    /// </summary>
    public class TokenResponse
    {
        public int error_code { get; set; }
        public string message { get; set; }
        public string access_token { get; set; }
    }
}
