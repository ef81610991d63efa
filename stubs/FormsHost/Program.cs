// The start on the stand-in host: does the host's part as Forms.Init and LoadApplication do on
// a phone, then prints the title of the page shown.
using System;
using Xamarin.Forms;

namespace FormsHost
{
    static class Program
    {
        static void Main()
        {
            Host.Init();
            var app = new Valtatia.MobileSales.App();
            Host.LoadApplication(app);
            Page pageShown = app.MainPage is NavigationPage navPage ? navPage.CurrentPage : app.MainPage;
            Console.WriteLine(pageShown.Title);
        }
    }
}
