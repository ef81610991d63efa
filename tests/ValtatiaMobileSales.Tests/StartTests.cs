/*
 * Checks start-up and sign-in: a new App shows the sign-in page inside a NavigationPage, and
 * signing in with the seeded settings opens the main menu for the chosen rep and run and keeps
 * that rep as the last one.
 */
using Valtatia.MobileSales;
using Valtatia.MobileSales.Classes;
using Valtatia.MobileSales.Screens;
using Xamarin.Forms;
using Xunit;

namespace ValtatiaMobileSales.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_OpensSignInInsideNavigationPage()
        {
            var run = new AppRun();

            var navPage = Assert.IsType<NavigationPage>(run.App.MainPage);
            Assert.IsType<frmSignIn>(navPage.CurrentPage);
            Assert.Equal("Sign In", navPage.CurrentPage.Title);
        }

        [Fact]
        public void SignIn_OpensMainMenuForPickedRepAndRun()
        {
            var run = AppRun.SignedIn();

            var main = run.TopAs<frmMain>();
            // The labels show the second seeded rep and run 7, taken from the last-used settings,
            // and AppGlobals.GuidRepID must equal the stored last rep.
            Assert.Equal("Bob", main.FindByName<Label>("lblSaleRep").Text);
            Assert.Equal("7", main.FindByName<Label>("lblRunNo").Text);
            Assert.Equal(AppGlobals.GuidRepID, clsSettings.LastRepID);
        }
    }
}
