/*
 * Code-behind for a Xamarin.Forms content page; its constructor only calls InitializeComponent to
 * build the layout declared in the paired XAML, and the class defines no fields, handlers or other
 * logic.
 */
using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.ViewModels;
using TouchPoint.Views;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using TouchPoint.BLEDeviceInfo;
using System.Windows.Input;
using Prism;
using Prism.Navigation;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Exceptions;

namespace TouchPoint.Views
{
    public partial class VitalsPage : ContentPage
    {
        public VitalsPage()
        {
            InitializeComponent();
        }
    }
}
