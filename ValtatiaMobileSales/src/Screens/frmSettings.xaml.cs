/*
 * Edits the sync URL kept in clsSettings on a modal page: it shows the stored value, Save writes
 * the trimmed text back after a confirmation and closes the page, and Cancel closes it without
 * saving.
 */
using Valtatia.MobileSales.Classes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valtatia.MobileSales.Screens
{
	public partial class frmSettings : ContentPage
	{
		public frmSettings()
        {
			InitializeComponent();

			Title = "Settings";

			btnCancel.Clicked += btnCancel_Clicked;
			btnSave.Clicked += btnSave_Clicked;
			PopulateData();
		}

		private void PopulateData()
		{
			txtSyncURL.Text = clsSettings.SyncUrl;
		}

		private async void btnSave_Clicked(object sender, EventArgs e)
		{
			// Whitespace-only input counts as empty and keeps the page open.
			if (txtSyncURL.Text.Trim().Length == 0)
				await DisplayAlert("Invalid Input", "Please enter Sync URL!", "Ok");
			else
			{
				if (await DisplayAlert("Question?", "Would you like to save it", "Yes", "No"))
				{
					clsSettings.SyncUrl = txtSyncURL.Text.Trim();

					await this.Navigation.PopModalAsync(false);
				}
			}

		}

		private async void btnCancel_Clicked(object sender, EventArgs e)
		{
			btnCancel.IsEnabled = false;
			await this.Navigation.PopModalAsync(false);
		}
	}
}
