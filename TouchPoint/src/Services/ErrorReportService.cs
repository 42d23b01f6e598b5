/*
 * Reports a handled exception to App Center Crashes, attaching identifiers read from secure
 * storage and the caller-supplied page and method names as properties. The three stored values are
 * awaited one after another before the report is sent, and the method returns true once TrackError
 * has been called.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TouchPoint.Services
{
    public class ErrorReportService
    {

        //Global error API POST
        public static async Task<bool> SendGeneralErrorAsync(Exception ex, String PageSource, String methodSource, String comments = "")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            
            //patient id
            String installId = await Xamarin.Essentials.SecureStorage.GetAsync("app_id");
            // The value stored under patient_id is reported under the AlertID key.
            String alertId = await Xamarin.Essentials.SecureStorage.GetAsync("patient_id");
            String providerId = await Xamarin.Essentials.SecureStorage.GetAsync("provider_id");
            parameters.Add("InstallID", installId);
            parameters.Add("AlertID", alertId);
            parameters.Add("ProviderID", providerId);
            parameters.Add("Source", PageSource);
            parameters.Add("SourceMethod", methodSource);
            parameters.Add("SystemComments", comments);

            Crashes.TrackError(ex, parameters);

            
           

            return true;
        }
    }
}
