using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.ViewModels;
using TouchPoint.Views;
using TouchPoint.Views.Framework;
using Xamarin.Forms;
using Newtonsoft.Json;
using TouchPoint.RESTService;
using System.Net.Http;
using TouchPoint.Services.Amwell;
using TouchPoint.BLEDeviceInfo;
using DeviceInformationService;
using System.Windows.Input;
using Prism.Common;
using Prism;
using Prism.Navigation;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using TouchPoint.BLE;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Extensions;
using Plugin.BLE.Abstractions.Exceptions;
using TouchPoint.Models.View;

namespace TouchPoint.Views
{
    public partial class VitalsPage : ContentPage
    {
        /// <summary>
        /// Builds the layout declared in this page's XAML; InitializeComponent must run before any
        /// named element from that markup is touched.
        /// </summary>
        public VitalsPage()
        {
            InitializeComponent();
        }
    }
}
