// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity, written for this project: the
// activity that hosts a Xamarin.Forms application on the phone.
using System;
using System.Linq;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.SendStart();
        }

        // Back goes to the page on top: a page that does not handle it is popped if it is modal;
        // otherwise the activity finishes.
        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            if (main != null)
            {
                var modal = main.Navigation.ModalStack.LastOrDefault();
                if ((modal ?? main).SendBackButtonPressed())
                {
                    return;
                }
                if (modal != null)
                {
                    main.Navigation.PopModalAsync();
                    return;
                }
            }
            base.OnBackPressed();
        }
    }
}
