// A stand-in for Prism's page dialog service, written for this project: alerts shown by the
// page currently on the screen.
using System.Threading.Tasks;
using Prism.Navigation;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        // True when the user chose acceptButton.
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PageNavigationService.GetCurrentPage().DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PageNavigationService.GetCurrentPage().DisplayAlert(title, message, acceptButton, cancelButton);
        }
    }
}
