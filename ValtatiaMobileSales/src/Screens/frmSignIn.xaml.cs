/*
 * Sign-in page that loads the non-deleted representatives and the distinct run numbers from
 * ScannerDatabase into two pickers. Each picker preselects the choice saved at the last sign-in.
 * Signing in copies the chosen rep and run into AppGlobals and clsSettings, then opens frmMain
 * modally. The toolbar's sync and edit screens are awaited until they close, and then both pickers
 * are reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Valtatia.MobileSales.InterfaceClasses;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.Classes;

namespace Valtatia.MobileSales.Screens
{
	public partial class frmSignIn : ContentPage
	{
		#region "Variables"
		/// <summary>
		/// Kept in the same order as cboRepName's items, so picker index i is entry i here;
		/// btnSignIn_Clicked relies on this to look up the rep.
		/// </summary>
		List<Representatives> m_ListRepresentatives;
		/// <summary>
		/// Sign-in reads the run number back from the picker text, not from this list.
		/// </summary>
		List<RunCustomers> m_ListRunCustomers;
		#endregion

		#region "Automatic Properties"
		public static string AppVersion
		{
			get
			{
				// get this from Shared project automatically
				var Version = new AssemblyName(typeof(App).GetTypeInfo().Assembly.FullName).Version;
				return Version.ToString();
			}
		}
		#endregion

		public frmSignIn ()
		{
			InitializeComponent ();
			Title = "Sign In";
			btnSignIn.Clicked += btnSignIn_Clicked;
			cboRepName.SelectedIndexChanged += cboRepName_SelectedIndexChanged;
			cboRun.SelectedIndexChanged += cboRun_SelectedIndexChanged;
			CreateTestData ();
			lblVersion.Text = "Version: " + AppVersion;
			// Android uses the bare image file name, while other platforms use a path under the
			// Images folder.
			if (Device.OS == TargetPlatform.Android)
			{
				imgLogo.Source = "Lorvalin_Logo.jpg";
			}
			else
			{
				imgLogo.Source = "Images\\Lorvalin_Logo.jpg";
			}
			CreateMenu ();
	 		// Runs after the picker handlers are attached, so setting SelectedIndex in
	 		// PopulateData also sets whether the sign-in button is enabled.
	 		PopulateData();
		}
		#region "Methods"
		void CreateMenu ()
		{
			// Create toolbar menu items.
			const string strIcon = "Images\\Select64.png";
			var Update = new ToolbarItem {
				Text = "Update PDA",
				Icon = strIcon,
				Order = ToolbarItemOrder.Secondary
			};
			// Awaiting FormDialogResult holds the reload until the sync screen closes, so the
			// pickers show the newly synced reps and runs.
			Update.Clicked += async (sender, e) => {
				frmSync scrSync = new frmSync ();
				await Navigation.PushModalAsync (new NavigationPage (scrSync));
				// now need to wait for form to close
				await scrSync.FormDialogResult ();
				PopulateData ();

			};
			ToolbarItems.Add (Update);

			// Edit Reps
			var Reps = new ToolbarItem {
				Text = "Edit Reps",
				Icon = strIcon,
				Order = ToolbarItemOrder.Secondary
			};
			Reps.Clicked += async (sender, e) => {
				frmEditReps scrEditReps = new frmEditReps ();
				await Navigation.PushModalAsync (new NavigationPage (scrEditReps));
				// now need to wait for form to close
				await scrEditReps.FormDialogResult ();
				PopulateData ();
			};

			ToolbarItems.Add (Reps);

			// Edit Runs
			var Runs = new ToolbarItem {
				Text = "Edit Runs",
				Icon = strIcon,
				Order = ToolbarItemOrder.Secondary
			};
			Runs.Clicked += async (sender, e) => {
				frmEditRuns scrEditRuns = new frmEditRuns ();
				await Navigation.PushModalAsync (new NavigationPage (scrEditRuns));
				// now need to wait for form to close
				await scrEditRuns.FormDialogResult ();
				PopulateData ();
			};

			ToolbarItems.Add (Runs);

			// Settings
			var Settings = new ToolbarItem {
				Text = "Settings",
				Icon = strIcon,
				Order = ToolbarItemOrder.Secondary
			};
			// Unlike the other items, this one neither waits for the screen to close nor reloads
			// the pickers.
			Settings.Clicked += async (sender, e) => {
				frmSettings scrSettings = new frmSettings();
				await Navigation.PushModalAsync(new NavigationPage(scrSettings));
			};
			ToolbarItems.Add (Settings);

			// Exit App
			if (Device.OS == TargetPlatform.Windows) {
				var Exit = new ToolbarItem {
					Text = "Exit",
					Icon = strIcon,
					Order = ToolbarItemOrder.Secondary
				};
				Exit.Clicked += async (sender, e) => {
					
					// ask are you sure it to exit app
					bool blnRet = await DisplayAlert("Question?","Are you sure you want to exit","Yes","No");
					// This is the only way to do Application.Exit
					if (blnRet) {
						DependencyService.Get<IPlatformMethods>().ExitApp();	// closes the app and allows for some cleanup
					}
				}; // end Lambda
				ToolbarItems.Add (Exit);
			}
		}
		void CreateTestData ()
		{
		}
		void PopulateData()
		{
			// populate our combobox
			m_ListRepresentatives = ScannerDatabase.GetRepresentativesDeleted (false);
			cboRepName.Items.Clear ();
			// we need to default to Rep ID has stored on last "sign in"
			int pickRep = 0;
			int pickRun = 0;
			int counter = 0;
			foreach (Representatives RepItem in m_ListRepresentatives) {
				cboRepName.Items.Add (RepItem.Name);
				if (RepItem.RepID == clsSettings.LastRepID) {
					pickRep = counter;
				}
				counter++;
			}
			cboRepName.SelectedIndex = pickRep;


			m_ListRunCustomers = ScannerDatabase.GetRunCustomersDistinct (false);
			cboRun.Items.Clear ();
			counter = 0;
			foreach (RunCustomers RunItem in m_ListRunCustomers) {
				// Run numbers are shown as text; for example, run 12 appears as "12" and is parsed
				// back in btnSignIn_Clicked.
				cboRun.Items.Add (RunItem.RunNo.ToString ());
				if (RunItem.RunNo == clsSettings.LastRunNo) {
					pickRun = counter;
				}
				counter++;
			}
			cboRun.SelectedIndex = pickRun;
		}

		#endregion

		#region "Event Handlers"
		async void btnSignIn_Clicked(object sender, EventArgs e)
		{
			Representatives RepsItem = m_ListRepresentatives [cboRepName.SelectedIndex];
			AppGlobals.GuidRepID = RepsItem.RepID;
			AppGlobals.StrRepName = RepsItem.Name;
			// Parses the selected picker text, so "12" becomes run 12.
			AppGlobals.IntRunNo = Int32.Parse(cboRun.Items[cboRun.SelectedIndex]);
         // Saving these makes PopulateData preselect the same rep and run next time.
         clsSettings.LastRepID = AppGlobals.GuidRepID;
         clsSettings.LastRunNo = AppGlobals.IntRunNo;
			frmMain scrMain = new frmMain ();
			// On Android, frmMain is wrapped in a NavigationPage; other platforms push the page
			// directly.
			if (Device.OS == TargetPlatform.Android)
			{
				await Navigation.PushModalAsync(new NavigationPage(scrMain));
			}
			else
			{
				await Navigation.PushModalAsync(scrMain);
			}
	
		}
		void cboRun_SelectedIndexChanged(object sender,EventArgs e)
		{
			// The button is enabled only while both pickers have a selection, meaning neither
			// index is -1.
			btnSignIn.IsEnabled  = (cboRepName.SelectedIndex >= 0 && cboRun.SelectedIndex >= 0);
		}
		void cboRepName_SelectedIndexChanged(object sender,EventArgs e)
		{
			btnSignIn.IsEnabled  = (cboRepName.SelectedIndex >= 0 && cboRun.SelectedIndex >= 0);
		}
		#endregion
	}
}
