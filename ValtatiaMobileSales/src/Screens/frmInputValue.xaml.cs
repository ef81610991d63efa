/*
 * A modal prompt that shows a title and an editable value and reports OK or Cancel through the
 * task from FormDialogResult. After the task completes, the caller reads InputValue. It holds the
 * trimmed text on OK and the initial value on Cancel.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmInputValue : ContentPage
    {
        #region Declaration
        private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;

        private string m_strInputValue = "";

        #endregion

        #region Methods

        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            // Must be called before OK or Cancel is tapped, because both handlers call SetResult
            // on this source.
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
            return m_taskFormDialogResult.Task;
        }
        public string InputValue { get { return m_strInputValue; } set { m_strInputValue = value; } }


        #endregion

        #region Constructor and Destructor

        public frmInputValue(string strInputTitle, string strInputValue, Keyboard objKeyBoard)
        {
            InitializeComponent();

            // The caller picks the keyboard; frmEditRuns passes Keyboard.Numeric for run numbers.
            txtInputValue.Keyboard = objKeyBoard;
            lblIntputTitle.Text = strInputTitle;
            txtInputValue.Text = strInputValue;
            // Seeded with the initial value so InputValue returns it if the dialog is cancelled.
            m_strInputValue = strInputValue;
            btnOK.Clicked += btnOK_Clicked;
            btnCancel.Clicked += btnCancel_Clicked;

            txtInputValue.Focus();
        }

        #endregion

        #region Events

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            btnCancel.IsEnabled = false;
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
            await Navigation.PopModalAsync(false);
        }

        private async void btnOK_Clicked(object sender, EventArgs e)
        {
            // Trimmed, so "  42 " is returned as "42".
            m_strInputValue = txtInputValue.Text.Trim();
            // Disabling the button before SetResult keeps a second tap from completing the source
            // twice.
            btnOK.IsEnabled = false;
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
            await Navigation.PopModalAsync(false);
        }
        #endregion
    }
}
