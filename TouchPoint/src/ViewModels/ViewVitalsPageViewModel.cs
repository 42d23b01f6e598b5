using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Prism.Commands;
using TouchPoint.DBModels;
using Xamarin.Forms;
using Prism.Navigation;
using TouchPoint.Services;

namespace TouchPoint.ViewModels
{
    public class ViewVitalsPageViewModel : ViewModelBase
    {
        #region private members
        private readonly LocalDbContext localDbContext;
        #endregion
        #region Constructors
        public ObservableCollection<IDeviceReading> Readings { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }

        private bool isRefreshing;
        /// <summary>
        /// Set by the list when it is pulled down; cleared when the readings are loaded again.
        /// </summary>
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }
        public DelegateCommand<IDeviceReading> ItemSelectedCommand { get; private set; }
        /// <summary>
        /// A new command is built on every read. It holds no state, so each instance behaves the
        /// same.
        /// </summary>
        public DelegateCommand ExitCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await NavigateBack();
                });
            }
        }

        public ViewVitalsPageViewModel(LocalDbContext dbContext, INavigationService navigationService) : base(navigationService)
        {
            localDbContext = dbContext;
            this.Title = "View Vital Recordings";
            Readings = new ObservableCollection<IDeviceReading>();

            RefreshCommand = new DelegateCommand(async () =>
            {
                await LoadReadings();
                IsRefreshing = false;
            });

            ItemSelectedCommand = new DelegateCommand<IDeviceReading>(async (IDeviceReading r) =>
            {
                await ItemSelected(r);
            });

        }


        #endregion

        #region Methods
        private Task ItemSelected(IDeviceReading selectedItem)
        {
            return Task.CompletedTask;
        }


        /// <summary>
        /// Refills from the local database with the newest DateTime first. The list is cleared only
        /// once the readings are read, so loads that overlap do not both add them. On failure the
        /// error is reported and the list keeps what it held.
        /// </summary>
        public async Task LoadReadings()
        {
            try
            {
                var readings = await localDbContext.GetAllDeviceReadings();
                Readings.Clear();
                var sourcelist = readings.OrderByDescending(x => x.DateTime);
                foreach (IDeviceReading reading in sourcelist)
                {
                    Readings.Add(reading);
                }
            }
            catch(Exception ex)
            {
                // The report task is not awaited, so reporting never holds up the page.
                _ = ErrorReportService.SendGeneralErrorAsync(ex,"ViewVitalsPage","LoadReadings");
            }
        }
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedToAsync(parameters);

            // Reloads on every arrival, including returns from other pages, so new readings
            // appear.
            await LoadReadings();
        }

        private async Task NavigateBack()
        {
            await NavigationService.GoBackAsync();
        }


        #endregion
    }
}
