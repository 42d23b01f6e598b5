/*
 * Lists patient-education entries kept in the local VucaEducation table and opens the chosen one
 * in the system browser. On each arrival the table is filled from the cloud service if it is
 * empty, the viewer's token URL is fetched, and the entries of type meds are shown sorted by name.
 * The three button commands each re-query one type into the Medication collection.
 * ItemSelectedCommand builds an address from TokenUrl plus query parameters chosen by the entry's
 * type.
 */
using Microsoft.EntityFrameworkCore;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TouchPoint.DBModels;
using TouchPoint.Extensions;
using TouchPoint.Models;
using TouchPoint.Services;
using Xamarin.Essentials;

namespace TouchPoint.ViewModels
{
    /// <summary>
    /// TokenUrl is the shared state here: OnNavigatedTo sets it and every selection appends query
    /// parameters to it.
    /// </summary>
    public class EducationPageViewModel : ViewModelBase
    {
        #region Private Services
        private readonly IPageDialogService dialogService;
        private readonly LocalDbContext localDBContext;
        private readonly CloudRestService CRService;

        /// <summary>
        /// Base address returned by GetVucaUrl; empty until OnNavigatedTo fetches it.
        /// </summary>
        string TokenUrl = "";
        /// <summary>
        /// Address last opened; rebuilt on each selection.
        /// </summary>
        string vucaUrl;
        #endregion


        #region Command and Property - Data Bindings

        /// <summary>
        /// Each read of these button command properties builds a new command.
        /// </summary>
        public DelegateCommand NavigateBack => new DelegateCommand(async () =>
        {
            await NavigateBackToMain();
        });

        public DelegateCommand MedicationButton => new DelegateCommand(async () =>
        {
            await LoadMedicationList();
        });

        public DelegateCommand AdministrationButton => new DelegateCommand(async () =>
        {
            await LoadAdministrationList();
        });

        public DelegateCommand ConditionButton => new DelegateCommand(async () =>
        {
            await LoadConditionList();
        });

        /// <summary>
        /// Created once in the constructor, unlike the button commands.
        /// </summary>
        public DelegateCommand<VucaData> ItemSelectedCommand { get; private set; }

        public List<VucaData> TestData { get; private set; }
        public ObservableCollection<VucaData> Medication { get; private set; }
        public ObservableCollection<VucaData> Administration { get; private set; }
        public ObservableCollection<VucaData> Condition { get; private set; }
        #endregion


        #region Class Constructor, Destroy and Navigate events

        /// <summary>
        /// Creates the three collections empty; nothing is loaded until the page is navigated to.
        /// </summary>
        public EducationPageViewModel(CloudRestService cloudRestService, LocalDbContext localDbContext, INavigationService navigationService, IPageDialogService pageDialogService)
            : base(navigationService)
        {
            Title = "Patient Education";
            dialogService = pageDialogService;
            localDBContext = localDbContext;
            CRService = cloudRestService;
            ItemSelectedCommand = new DelegateCommand<VucaData>(async (selectedItem) => await OnItemSelected(selectedItem));

            Medication = new ObservableCollection<VucaData>();
            Administration = new ObservableCollection<VucaData>();
            Condition = new ObservableCollection<VucaData>();
            TokenUrl = "";
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            base.OnNavigatedToAsync(parameters);

            // The cloud list is fetched only when the table has no rows, so later visits reuse the
            // stored entries and nothing is added twice.
            if (!localDBContext.VucaEducation.Any())
            {
                await GetVucaDetails();
            }

            // The token is fetched before the list is shown, so no item can be selected without it.
            this.TokenUrl = await CRService.GetVucaUrl();

            // Same query as LoadMedicationList: entries of type meds ordered by Name, run by the
            // database.
            var VucaData = await localDBContext.VucaEducation
                .Where(x => x.Type == "meds")
                .OrderBy(x => x.Name)
                .ToListAsync();

            // Clearing and then adding replaces the bound list's contents in place rather than
            // swapping the collection.
            Medication.Clear();
            Medication.AddRange(VucaData);
        }

        /// <summary>
        /// Adds every entry of the response's Data and saves them in one SaveChangesAsync call. It
        /// does not look for rows already present; OnNavigatedTo calls it only on an empty table.
        /// </summary>
        public async Task GetVucaDetails()
        {
            var vucaResponse = await CRService.GetVucaData();
            localDBContext.VucaEducation.AddRange(vucaResponse.Data);
            await localDBContext.SaveChangesAsync();
        }

        #endregion

        /// <summary>
        /// Re-runs the meds query, so the list reflects the table's current rows.
        /// </summary>
        public async Task LoadMedicationList()
        {
            var VucaData = await localDBContext.VucaEducation
                .Where(x => x.Type == "meds")
                .OrderBy(x => x.Name)
                .ToListAsync();

            Medication.Clear();
            Medication.AddRange(VucaData);
        }

        /// <summary>
        /// Shares the Medication collection with the other loaders. Each clears it only once its
        /// query has returned, so the last query to finish decides what it holds.
        /// </summary>
        public async Task LoadAdministrationList()
        {
            var VucaData = await localDBContext.VucaEducation
                .Where(x => x.Type == "admi")
                .OrderBy(x => x.Name)
                .ToListAsync();

            Medication.Clear();
            Medication.AddRange(VucaData);
        }

        /// <summary>
        /// Filters on cond, the same type that OnItemSelected opens with idtype 4.
        /// </summary>
        public async Task LoadConditionList()
        {
            var VucaData = await localDBContext.VucaEducation
                .Where(x => x.Type == "cond")
                .OrderBy(x => x.Name)
                .ToListAsync();

            Medication.Clear();
            Medication.AddRange(VucaData);
        }

        /// <summary>
        /// Each type maps to its own idtype: meds uses 1 with a drug id, admi uses 3 and cond uses
        /// 4 with the video id. Any other type opens nothing, and a null item throws into the catch
        /// below.
        /// </summary>
        private async Task OnItemSelected(VucaData selectedItem)
        {
            try
            {
                if (selectedItem.Type == "meds")
                {
                    // Removes every dash from the formatted code before it is appended as drugid;
                    // for example, 12345-678 becomes 12345678.
                    string noDash = selectedItem.NDC9Formatted.Replace("-", "");
                    vucaUrl = TokenUrl + "&idtype=1&drugid=" + noDash;
                    await Browser.OpenAsync(vucaUrl, BrowserLaunchMode.SystemPreferred);
                }
                else
                {
                    if (selectedItem.Type == "cond")
                    {
                        // vid is the entry's VucaVideoID in its default string form, appended
                        // after the token's own parameters.
                        vucaUrl = TokenUrl + "&idtype=4&vid=" + selectedItem.VucaVideoID.ToString();
                        await Browser.OpenAsync(vucaUrl, BrowserLaunchMode.SystemPreferred);
                    }
                    else
                    {
                        if (selectedItem.Type == "admi")
                        {
                            vucaUrl = TokenUrl + "&idtype=3&vid=" + selectedItem.VucaVideoID.ToString();
                            await Browser.OpenAsync(vucaUrl, BrowserLaunchMode.SystemPreferred);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Without the viewer's token (its request failed) the address is not absolute and
                // the browser throws; the error is reported and the page stays.
                ErrorReportService.SendGeneralErrorAsync(ex, "EducationPage", "OnItemSelected", "");
            }
        }

        public async Task NavigateBackToMain()
        {
            await this.NavigationService.GoBackAsync();
        }
    }
}
