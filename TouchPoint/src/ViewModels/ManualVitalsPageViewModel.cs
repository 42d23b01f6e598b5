/*
 * Lets the user type in a vital-sign reading by hand, save it locally and send it to the cloud
 * service. Choosing an entry in ReadingTypes sets ReadingTypeSelected, whose change callback runs
 * SetViews to label and show up to three rows, A, B and C, and to reset their values to zero.
 * SubmitReading builds the reading object matching the selected index from the A2, B2 and C2
 * values, checks it, stores it in the local database, posts it, marks it synced on success and
 * returns to the previous page. The order of ReadingTypes must match the case numbers in SetViews
 * and SubmitReading.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TouchPoint.DBModels;
using TouchPoint.Services;
using TouchPoint.Resx;


namespace TouchPoint.ViewModels
{
    public class ManualVitalsPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService dialogService;
        private readonly LocalDbContext localDbContext;
        private readonly CloudRestService CRService;
        
        /// <summary>
        /// Built once in the constructor, unlike ExitCommand, which creates a new command on each
        /// read.
        /// </summary>
        public DelegateCommand SubmitButtonCommand { get; private set; }
        public DelegateCommand ExitCommand => new DelegateCommand(async () => await NavigateBack());
        /// <summary>
        /// A position in this list is the type code: 0 pulse oximeter, 1 weight, 2 blood pressure,
        /// 3 glucose, 4 temperature.
        /// </summary>
        public IEnumerable<string> ReadingTypes { get; private set; }
        /// <summary>
        /// -1 means nothing chosen; SetViews ignores it, so every row stays hidden.
        /// </summary>
        private int readingTypeSelected = -1;
        public int ReadingTypeSelected
        {
            get { return readingTypeSelected; }
            // Prism runs the callback only when the value actually changes, so picking the same
            // type again keeps the entered values, while a different type calls SetViews, which
            // zeroes them.
            set => SetProperty(ref readingTypeSelected, value, () => 
            {
                RaisePropertyChanged("ReadingTypes");
                SetViews(readingTypeSelected);
            });
        }

        /// <summary>
        /// Each row A, B and C has a Show flag, a label (1), a numeric value the user edits (2) and
        /// a unit (3); only the doubles A2Text, B2Text and C2Text go into the reading.
        /// </summary>
        private bool a1Show;
        public bool A1Show
        {
            get { return a1Show; }
            set
            {
                SetProperty(ref a1Show, value);
            }
        }

        private string a1Text;
        public string A1Text
        {
            get { return a1Text; }
            set
            {
                SetProperty(ref a1Text, value);
            }
        }

        private bool a2Show;
        public bool A2Show
        {
            get { return a2Show; }
            set
            {
                SetProperty(ref a2Show, value);
            }
        }

        private double a2Text;
        public double A2Text
        {
            get { return a2Text; }
            set
            {
                SetProperty(ref a2Text, value);
            }
        }

        private bool a3Show;
        public bool A3Show
        {
            get { return a3Show; }
            set
            {
                SetProperty(ref a3Show, value);
            }
        }

        private string a3Text;
        public string A3Text
        {
            get { return a3Text; }
            set
            {
                SetProperty(ref a3Text, value);
            }
        }

        private bool b1Show;
        public bool B1Show
        {
            get { return b1Show; }
            set
            {
                SetProperty(ref b1Show, value);
            }
        }

        private string b1Text;
        public string B1Text
        {
            get { return b1Text; }
            set
            {
                SetProperty(ref b1Text, value);
            }
        }

        private bool b2Show;
        public bool B2Show
        {
            get { return b2Show; }
            set
            {
                SetProperty(ref b2Show, value);
            }
        }

        private double b2Text;
        public double B2Text
        {
            get { return b2Text; }
            set
            {
                SetProperty(ref b2Text, value);
            }
        }

        private bool b3Show;
        public bool B3Show
        {
            get { return b3Show; }
            set
            {
                SetProperty(ref b3Show, value);
            }
        }

        private string b3Text;
        public string B3Text
        {
            get { return b3Text; }
            set
            {
                SetProperty(ref b3Text, value);
            }
        }

        private bool c1Show;
        public bool C1Show
        {
            get { return c1Show; }
            set
            {
                SetProperty(ref c1Show, value);
            }
        }

        private string c1Text;
        public string C1Text
        {
            get { return c1Text; }
            set
            {
                SetProperty(ref c1Text, value);
            }
        }

        private bool c2Show;
        public bool C2Show
        {
            get { return c2Show; }
            set
            {
                SetProperty(ref c2Show, value);
            }
        }

        private double c2Text;
        public double C2Text
        {
            get { return c2Text; }
            set
            {
                SetProperty(ref c2Text, value);
            }
        }

        private bool c3Show;
        public bool C3Show
        {
            get { return c3Show; }
            set
            {
                SetProperty(ref c3Show, value);
            }
        } 

        private string c3Text;
        public string C3Text
        {
            get { return c3Text; }
            set
            {
                SetProperty(ref c3Text, value);
            }
        }

        /// <summary>
        /// Takes CloudRestService by injection and builds the fixed type list; all rows start
        /// hidden and zeroed to match the -1 selection.
        /// </summary>
        public ManualVitalsPageViewModel(CloudRestService cloudRestService, LocalDbContext localDbContext, INavigationService navigationService, IPageDialogService pageDialogService)
            : base(navigationService)
        {
            Title = AppResources.ManualVitalsPageTitle;
            this.localDbContext = localDbContext;
            CRService = cloudRestService;
            dialogService = pageDialogService;

            // Build commands
            SubmitButtonCommand = new DelegateCommand(async () => await SubmitReading());
           
            ReadingTypes = new List<string>()
            {
                AppResources.PO,
                AppResources.WT,
                AppResources.BP,
                AppResources.BG,
                AppResources.T
            };

            // Set Default
            A1Show = false;
            A1Text = "";
            A2Show = false;
            // 0f is a float literal widened to these double properties; zero also counts as "not
            // entered" in ValidUserInput.
            A2Text = 0f;
            A3Show = false;
            A3Text = "";
            B1Show = false;
            B1Text = "";
            B2Show = false;
            B2Text = 0f;
            B3Show = false;
            B3Text = "";
            C1Show = false;
            C1Text = "";
            C2Show = false;
            C2Text = 0f;
            C3Show = false;
            C3Text = "";
        }

        /// <summary>
        /// Sets all eighteen row properties for the given type, so no label or value from the
        /// previous type survives a switch, and every case zeroes the three values. Values outside
        /// 0 to 4, including -1, change nothing.
        /// </summary>
        public void SetViews(int type)
        {
            switch (type)
            {
                // Pulse Oxymeter
                case 0:
                    A1Show = true;
                    A1Text = "Pulse";
                    A2Show = true;
                    A2Text = 0f;
                    A3Show = true;
                    A3Text = "HR";
                    B1Show = true;
                    B1Text = "Oxygen";
                    B2Show = true;
                    B2Text = 0f;
                    B3Show = true;
                    B3Text = "%";
                    C1Show = false;
                    C1Text = "";
                    C2Show = false;
                    C2Text = 0f;
                    C3Show = false;
                    C3Text = "";
                    break;

                // Weight Scale
                case 1:
                    A1Show = true;
                    A1Text = "Weight";
                    A2Show = true;
                    A2Text = 0f;
                    A3Show = true;
                    A3Text = "lb";
                    B1Show = false;
                    B1Text = "";
                    B2Show = false;
                    B2Text = 0f;
                    B3Show = false;
                    B3Text = "";
                    C1Show = false;
                    C1Text = "";
                    C2Show = false;
                    C2Text = 0f;
                    C3Show = false;
                    C3Text = "";
                    break;

                // Blood Pressure
                case 2:
                    // Blood pressure uses all three rows: A and B carry no unit, and C holds the
                    // heart rate that SubmitReading sends as HeartRateReading.
                    A1Show = true;
                    A1Text = "Systolic";
                    A2Show = true;
                    A2Text = 0f;
                    A3Show = false;
                    A3Text = "";
                    B1Show = true;
                    B1Text = "Diastolic";
                    B2Show = true;
                    B2Text = 0f;
                    B3Show = false;
                    B3Text = "";
                    C1Show = true;
                    C1Text = "HeartRate";
                    C2Show = true;
                    C2Text = 0f;
                    C3Show = true;
                    C3Text = "bpm";

                    break;

                // Blood Glucose
                case 3:
                    A1Show = true;
                    A1Text = "Blood Sugar";
                    A2Show = true;
                    A2Text = 0f;
                    A3Show = true;
                    A3Text = "mg/DL";
                    B1Show = false;
                    B1Text = "";
                    B2Show = false;
                    B2Text = 0f;
                    B3Show = false;
                    B3Text = "";
                    C1Show = false;
                    C1Text = "";
                    C2Show = false;
                    C2Text = 0f;
                    C3Show = false;
                    C3Text = "";
                    break;

                // Thermometer
                case 4:
                    A1Show = true;
                    A1Text = "Temperature";
                    A2Show = true;
                    A2Text = 0f;
                    A3Show = true;
                    A3Text = "f";
                    B1Show = false;
                    B1Text = "";
                    B2Show = false;
                    B2Text = 0f;
                    B3Show = false;
                    B3Text = "";
                    C1Show = false;
                    C1Text = "";
                    C2Show = false;
                    C2Text = 0f;
                    C3Show = false;
                    C3Text = "";
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// The whole body sits in a try, so an exception from validation, the database or the
        /// network is reported and the user stays on the page.
        /// </summary>
        public async Task SubmitReading()
        {
            try
            {
                IDeviceReading reading = null;

                // With nothing selected (-1) reading stays null and is passed to both checks as
                // null.
                switch (ReadingTypeSelected)
                {
                    case 0:
                        reading = new PulseOxReading()
                        {
                            HeartRate = A2Text,
                            OxygenLevel = B2Text
                        };
                        break;

                    case 1:
                        reading = new WeightScaleReading()
                        {
                            Weight = A2Text
                        };
                        break;

                    case 2:
                        reading = new BloodPressureReading()
                        {
                            DiastolicReading = B2Text,
                            SystolicReading = A2Text,
                            HeartRateReading = C2Text
                        };
                        break;

                    case 3:
                        reading = new BloodGlucoseReading()
                        {
                            Reading = A2Text
                        };
                        break;

                    case 4:
                        reading = new TemperatureReading()
                        {
                            Temperature = A2Text
                        };
                        break;

                    default:
                        break;
                }

                // ValidationService runs first and ValidUserInput only if it passes. For blood
                // pressure, A2 120, B2 80 and C2 0 pass ValidUserInput because the heart-rate row
                // is not checked, while A2 120 and B2 0 fail and show the alert.
                if (ValidationService.IsValidReading(reading) && ValidUserInput(reading))
                {
                    // Only one of the five type tests can match. Each branch saves the row locally
                    // before posting, so the reading is kept even if the post fails, and the page
                    // goes back whatever the server answered.
                    if (reading is PulseOxReading pulseOxReading)
                    {
                        localDbContext.PulseOxReadings.Add(pulseOxReading);
                        await localDbContext.SaveChangesAsync();
                        var response = await CRService.Add(reading);

                        if (response.error_code == 0)
                        {
                            // The second save persists the flag because the entity added above is
                            // still tracked by localDbContext.
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }

                        await NavigationService.GoBackAsync();
                    }

                    if (reading is WeightScaleReading weightReading)
                    {
                        localDbContext.WeightScaleReadings.Add(weightReading);
                        await localDbContext.SaveChangesAsync();
                        var response = await CRService.Add(reading);

                        if (response.error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }

                        await NavigationService.GoBackAsync();
                    }

                    if (reading is BloodPressureReading bp)
                    {
                        localDbContext.BloodPRessureReadings.Add(bp);
                        await localDbContext.SaveChangesAsync();
                        var response = await CRService.Add(reading);

                        if (response.error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }

                        await NavigationService.GoBackAsync();
                    }

                    if (reading is BloodGlucoseReading glucoseReading)
                    {
                        localDbContext.BloodGlucoseReadings.Add(glucoseReading);
                        await localDbContext.SaveChangesAsync();
                        var response = await CRService.Add(reading);

                        if (response.error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }

                        await NavigationService.GoBackAsync();
                    }

                    if (reading is TemperatureReading tempReading)
                    {
                        localDbContext.TemperatureReadings.Add(tempReading);
                        await localDbContext.SaveChangesAsync();
                        var response = await CRService.Add(reading);

                        if (response.error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }

                        await NavigationService.GoBackAsync();
                    }
                }
                else
                    await dialogService.DisplayAlertAsync("Invalid Input", "Please enter a valid reading", "OK");
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "ManualVitalsPage", "SubmitReading", "");
            }
        }

        /// <summary>
        /// Treats 0 as "not entered": pulse oximeter and blood pressure need both A2Text and B2Text
        /// nonzero, the single-value types need A2Text nonzero, and null or any other type gives
        /// false. Negative values pass this check.
        /// </summary>
        private bool ValidUserInput(IDeviceReading reading)
        {
            bool result = false;

            if(reading is PulseOxReading || reading is BloodPressureReading)
            {
                if (A2Text != 0 && B2Text != 0)
                {
                    result = true;
                }
            }
            else
            if (reading is WeightScaleReading || reading is TemperatureReading ||
                reading is BloodGlucoseReading)
            {
                if (A2Text != 0)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Called when the Page Navigation has been called.
        /// </summary>
        /// <param name="parameters">Parameters Sent along with navigation.</param>
        /// <returns>void</returns>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedToAsync(parameters);
        }

        /// <summary>
        /// Backs ExitCommand; returns to the previous page without saving anything typed.
        /// </summary>
        private async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }
    }

}
