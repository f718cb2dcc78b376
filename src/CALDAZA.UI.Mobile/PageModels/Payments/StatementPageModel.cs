/*
 * Loads the user's premium statements for a summary page, keeps one statement on display, and
 * downloads the displayed one as a PDF. The constructor starts the fetch without awaiting it.
 * GetPaymentStatements then fills StatementDetails and displays the first entry, or shows a
 * no-statement message when nothing comes back. Setting SelectedStatement looks that statement up
 * in the list and displays it. StatementCommand's "Print" option fetches the displayed statement's
 * PDF and hands it to the platform download service.
 */
namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    using CALDAZA.UI.Mobile.Models;
    using CALDAZA.UI.Mobile.PageModels.Common;
    using CALDAZA.UI.Mobile.Utility;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class StatementPageModel : BasePageModel
    {
        #region Class Variables
        private const string PAGETITLE = "Statement Summary";

        private const string API_PREMIUMSTATEMENTS = "/Payment/PremiumStatements";
        /// <summary>
        /// The placeholder takes the displayed statement's StatementNumber.
        /// </summary>
        private const string API_DOWN_PREMIUMSTATEMENT = "/Payment/PremiumStatement/{0}";
        private const string ALERT_MSG_NOSTATEMENT = "No statement available.";
        private bool _loaded;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor to initialize Statement page model and it's object
        /// </summary>
        public StatementPageModel()
        {
            NavigationPageTitle = PAGETITLE;

            StatementCommand = new Command(OnStatementCommand);
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            // GetPaymentStatements is async void, so Loaded becomes true before the statements
            // arrive.
            GetPaymentStatements();
            Loaded = true;
        }
        #endregion

        #region Bindable Properties
        public bool Loaded
        {
            get
            {
                return _loaded;
            }

            set
            {
                _loaded = value;
                OnPropertyChanged(nameof(Loaded));
            }
        }
        private ObservableCollection<Statement> _StatementDetails;
        public ObservableCollection<Statement> StatementDetails
        {
            get
            {
                return _StatementDetails;
            }
            set
            {
                _StatementDetails = value;
                OnPropertyChanged(nameof(StatementDetails));
            }
        }

        private Statement _SelectedStatement;
        public Statement SelectedStatement
        {
            get
            {
                return _SelectedStatement;
            }
            set
            {
                _SelectedStatement = value;
                // A null selection leaves the displayed statement as it was.
                if (_SelectedStatement != null)
                {
                    LoadSelectedStatement(_SelectedStatement);
                }
                OnPropertyChanged(nameof(SelectedStatement));
            }
        }
        private Statement _ShowSelectedStatement;
        public Statement ShowSelectedStatement
        {
            get
            {
                return _ShowSelectedStatement;
            }
            set
            {
                _ShowSelectedStatement = value;

                OnPropertyChanged(nameof(ShowSelectedStatement));
            }
        }
        /// <summary>
        /// Starts true so the message area shows until a load finds statements.
        /// </summary>
        private bool _NoStatementInfoVisible = true;
        public bool NoStatementInfoVisible
        {
            get
            {
                return _NoStatementInfoVisible;
            }

            set
            {
                if (_NoStatementInfoVisible != value)
                {
                    _NoStatementInfoVisible = value;
                    OnPropertyChanged(nameof(NoStatementInfoVisible));
                }
            }
        }
        private string _NoStatementInfo;
        public string NoStatementInfo
        {
            get
            {
                return _NoStatementInfo;
            }

            set
            {
                if (_NoStatementInfo != value)
                {
                    _NoStatementInfo = value;
                    OnPropertyChanged(nameof(NoStatementInfo));
                }
            }
        }

        public ICommand StatementCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        #endregion
        #region Command

        private void OnStatementCommand(object obj)
        {
            string SelectedOption = obj.ToString();
            // Only "Print" and "Go Back" are handled; the pop is not awaited, and any other value
            // does nothing.
            switch (SelectedOption)
            {
                case "Print":
                    DownloadStatementPDF();
                    break;
                case "Go Back":
                    Application.Current.MainPage.Navigation.PopAsync();
                    break;
            }
        }
        #endregion
        #region Public  Methods
        public async void GetPaymentStatements()
        {
            IsBusy = true;
            CaldazaResponseMessage mpiresponse = await CaldazaServiceHandler.HttpClientGetAsync(API_PREMIUMSTATEMENTS, PageTitle);

            // A null response leaves StatementDetails unchanged, so on a first load it stays null
            // and the no-statement message shows.
            if (mpiresponse != null)
            {
                string responsedata = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();
                // An empty body or the literal text "null" counts as no statements.
                if (!string.IsNullOrEmpty(responsedata) && responsedata != "null")
                {
                    StatementDetails = new CustomObservableCollection<Statement>(JsonConvert.DeserializeObject<List<Statement>>(responsedata));
                    // Take(1).FirstOrDefault() yields the first statement, or null for an empty
                    // JSON array, which then falls into the no-statement branch below.
                    ShowSelectedStatement = StatementDetails.Take(1).FirstOrDefault();
                }
                else
                {
                    StatementDetails = null;
                }
            }
            if (StatementDetails == null || StatementDetails.Count <= 0)
            {
                NoStatementInfo = ALERT_MSG_NOSTATEMENT;
                NoStatementInfoVisible = true;
            }
            else
                NoStatementInfoVisible = false;
            IsBusy = false;
        }

        #endregion
        #region Private  Methods
        private void LoadSelectedStatement(Statement selectedStatement)
        {
            // The lookup by PremiumStatementID returns the list's own instance; if nothing
            // matches, the displayed statement becomes null and Print does nothing.
            ShowSelectedStatement = StatementDetails.Where(x => x.PremiumStatementID == selectedStatement.PremiumStatementID).FirstOrDefault();
        }
        private async void DownloadStatementPDF()
        {
            // Nothing can be printed until a statement is displayed.
            if (ShowSelectedStatement == null)
            {
                return;
            }
            IsBusy = true;
            CaldazaResponseMessage mpiresponse = await CaldazaServiceHandler.HttpClientGetAsync(string.Format(API_DOWN_PREMIUMSTATEMENT, ShowSelectedStatement.StatementNumber), string.Empty);
            if (mpiresponse != null)
            {
                IsBusy = true;
                var pdfBuffer = await mpiresponse.HttpResponseMessage.Content.ReadAsByteArrayAsync();
                // An empty body shows the unable-to-open alert instead of saving a file.
                if (pdfBuffer.Length > 0)
                {
                    // The name comes from the Content-Disposition header through PdfFileName when
                    // that header is present; otherwise statement number 1045, for example, falls
                    // back to "Statement_1045.pdf".
                    string filename = mpiresponse.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName.PdfFileName();

                    // The platform IDownloadManager receives the bytes, the file name and the
                    // "StatmentPage" tag.
                    DependencyService.Get<IDownloadManager>().Download(pdfBuffer, string.IsNullOrEmpty(filename) ? "Statement_" + ShowSelectedStatement.StatementNumber + ".pdf" : filename, "StatmentPage");
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = StringResources.ALERT_FORM_UNABLE_OPEN_DOCUMENT });
                }
            }
            else
            {
                // A null response only clears the busy state, with no alert.
                IsBusy = false;
            }
        }
        #endregion
    }
}
