/*
 * Shows a fixed, two-group list of PDF forms whose URLs are built from
 * ApplicationConfig.WebHomeUrl, and downloads the chosen form through the platform's
 * IDownloadManager. Progress and failures come back as MessagingCenter messages under the key
 * "AlertFormsPage", and these switch IsBusy or show alerts. SubscribeMessageCenter adds the
 * handler for the case where no app can open the document, and it has to be called separately from
 * construction.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

using CALDAZA.UI.Mobile;
using System;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    public class FormsPageModel : BasePageModel
    {
        private ObservableCollection<GroupedFormModel> _formDocuments;
        private bool _loaded;

        public ObservableCollection<GroupedFormModel> FormDocuments
        {
            get { return _formDocuments; }
            set
            {
                _formDocuments = value;
                OnPropertyChanged(nameof(FormDocuments));
            }
        }

        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set {
                _loaded = value;
                OnPropertyChanged(nameof(Loaded));
            }
        }

        public Command FormSelectionCommand { get; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        public FormsPageModel(INavigation navigation) {

            // The command parameter is the form title, which LoadForm uses as its lookup key.
            FormSelectionCommand = new Command(x => LoadForm(x));
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            FormDocuments = new ObservableCollection<GroupedFormModel>();
            LoadList();
            Navigation = navigation;

            // These handlers receive only messages sent with a string sender; apart from the catch
            // in LoadForm, SetBusyFalse is the only way this class clears the busy state that
            // LoadForm sets.
            MessagingCenter.Subscribe<string>("AlertFormsPage", "AlertFormsPageError", (sender) =>
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_FORMDOCUMENT, Message = StringResources.ALERT_WENT_WRONG });
            });
            MessagingCenter.Subscribe<string>("AlertFormsPage", "SetBusyTrue", (sender) =>
            {
                IsBusy = true;
            });

            MessagingCenter.Subscribe<string>("AlertFormsPage", "SetBusyFalse", (sender) =>
            {
                IsBusy = false;
            });
            Loaded = true;
        }

        /// <summary>
        /// LoadForm searches only the first two groups by title, so each form must sit in one of
        /// them and titles must be unique for the intended file to be found.
        /// </summary>
        private void LoadList()
        {
            GroupedFormModel health = new GroupedFormModel("Health");
            GroupedFormModel pension = new GroupedFormModel("Pension");

            FormsModel changeAddress = new FormsModel(title: "Change Address", 
                filePath: $"{ApplicationConfig.WebHomeUrl}/src/assets/files/forms/general/ChangeofAddress.pdf",
                isOnline: true,
                allowDownload: true);

            FormsModel changeName = new FormsModel(title: "Change Name",
                filePath: $"{ApplicationConfig.WebHomeUrl}/src/assets/files/forms/pension/PensionBeneficiary.pdf",
                isOnline: true,
                allowDownload: true);

            FormsModel hpEnrollment = new FormsModel(title: "Beneficiary Enrollment Form",
                filePath: $"{ApplicationConfig.WebHomeUrl}/src/assets/files/forms/eligibility/HPBeneficiaryCard.pdf",
                isOnline: true,
                allowDownload: true);

            FormsModel hpBenefitSelection = new FormsModel(title: "Benefit Selection Form",
                filePath: $"{ApplicationConfig.WebHomeUrl}/src/assets/files/forms/eligibility/Benefit%20Selection.pdf",
                isOnline: true,
                allowDownload: true);
            
            health.Add(changeAddress);
            health.Add(changeName);
            pension.Add(hpEnrollment);
            pension.Add(hpBenefitSelection);

            FormDocuments.Add(health);
            FormDocuments.Add(pension);
        }

        public void LoadForm(object title)
        {
            try
            {
                // Looks in the first group, then in the second; First throws when the title is in
                // neither, and a null title also throws, and both land in the catch. Example:
                // "Benefit Selection Form" is not in Health and is found in Pension.
                FormsModel model = (FormDocuments[0].FirstOrDefault(x => x.Title == title.ToString()) ?? FormDocuments[1].First(x => x.Title == title.ToString()));

                IsBusy = true;
                // Spaces and double quotes are removed, so "Change Address" is saved as
                // "ChangeAddress.pdf".
                var docName = model.Title.Replace(" ", "").Replace("\"", "").Trim();

                // Passes "AlertFormsPage", the same key that the subscriptions in this class
                // listen on.
                DependencyService.Get<IDownloadManager>().DownloadFile(model.FilePath, docName + ".pdf", "AlertFormsPage");
            }
            catch (Exception)
            {
                IsBusy = false;
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_FORMDOCUMENT, Message = StringResources.ALERT_WENT_WRONG });
            }
        }

        /// <summary>
        /// The constructor does not call this method, so callers must invoke it to receive the
        /// no-app message.
        /// </summary>
        public void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<string>("AlertFormsPage", "AlertFormsPageNoApp", (sender) =>
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_FORMDOCUMENT, Message = StringResources.ALERT_FORM_NO_APP_DOCUMENT });
            });
        }
    }
}
