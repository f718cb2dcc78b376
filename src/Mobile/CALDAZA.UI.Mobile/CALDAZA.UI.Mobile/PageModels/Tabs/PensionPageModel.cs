/*
 * Backs the pension tab. It loads the member's pension record and then the yearly benefit rows,
 * and turns those rows into retiree health totals that are written back into that record.
 * GetPensionSummary must finish before GetAnnualBenefitSummary, because the second method writes
 * into the PensionModel that the first one creates. The Significant Milestones PDF download
 * reports back through MessagingCenter messages tagged "AlertSignificantMilestones", and those
 * messages toggle IsBusy. PageVisit records the visit on the server and then stores a local flag.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    public class PensionPageModel : Common.BasePageModel
    {
        private PensionModel _pensionModel;
        public PensionModel PensionModel
        {
            get
            {
                return _pensionModel;
            }
            set
            {
                // Assigning the same instance again is ignored, so the view is only notified when
                // a different object is set.
                if (_pensionModel == value)
                    return;
                _pensionModel = value;
                OnPropertyChanged(nameof(PensionModel));
            }
        }

        private List<AnnualBenefitSummaryData> _annualBenefitSummaryDataModel;
        public List<AnnualBenefitSummaryData> AnnualBenefitSummaryDataModel
        {
            get
            {
                return _annualBenefitSummaryDataModel;
            }
            set
            {
                if (_annualBenefitSummaryDataModel == value)
                    return;
                _annualBenefitSummaryDataModel = value;
                OnPropertyChanged(nameof(AnnualBenefitSummaryDataModel));
            }
        }

        public DataStorageService storageService;

        private bool _loaded;
        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                // Unlike the model properties, this setter raises a change notification on every
                // assignment, even when the value is unchanged.
                _loaded = value;
                OnPropertyChanged(nameof(Loaded));
            }
        }

        private bool _showRetireeHealthHours;
        public bool ShowRetireeHealthHours
        {
            get
            {
                return _showRetireeHealthHours;
            }
            set
            {
                _showRetireeHealthHours = value;
                OnPropertyChanged(nameof(ShowRetireeHealthHours));
            }
        }

        public ICommand MenuCommand { get; set; }
        public ICommand TapCommand { get; set; }
        public ICommand SignificantMilestones { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        public PensionPageModel()
        {
            SetTabIcons("Pension");
            // Used only by PageVisit to keep the "pensionVisit" flag.
            storageService = new DataStorageService();

            TapCommand = new Command(OnTapped_MoreInfo);
            MenuCommand = new Command(OnMenuTap);
            SignificantMilestones = new Command(OnSignificantMilestonesClicked);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            Loaded = true;

            // These handlers listen for the tag that OnSignificantMilestonesClicked passes to the
            // download manager. Passing null as the source accepts the message from any sender.
            // They report a download error and switch the busy state on and off around the
            // download.
            MessagingCenter.Subscribe<string>("AlertSignificantMilestones", "AlertSignificantMilestonesError", (sender) =>
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = StringResources.ALERT_TITLE_FORMDOCUMENT,
                    Message = StringResources.ALERT_WENT_WRONG,
                });

            }, null);
            MessagingCenter.Subscribe<string>("AlertSignificantMilestones", "SetBusyTrue", (sender) =>
            {
                IsBusy = true;

            }, null);
            MessagingCenter.Subscribe<string>("AlertSignificantMilestones", "SetBusyFalse", (sender) =>
            {
                IsBusy = false;

            }, null);
            // Retiree health figures are shown only to participants who are not yet retired. The
            // same test decides, in GetAnnualBenefitSummary, whether the totals are computed or
            // forced to zero.
            ShowRetireeHealthHours = SessionManager.Instance.hasPersonType(PersonTypes.Participant.ToString()) && !ObjSessionModel.isRetiree;
            
        }

        public async Task GetAnnualBenefitSummary()
        {
            IsBusy = true;

            // A null response means the call failed. In that case only the busy flag is cleared,
            // and PensionModel keeps whatever health values it already had.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Retirement/AnnualBenefitSummary", StringResources.ALERT_TITLE_FAQ);
            if (response != null)
            {
                var responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                AnnualBenefitSummaryDataModel = JsonConvert.DeserializeObject<List<AnnualBenefitSummaryData>>(responseString);

                // An empty list zeroes both health fields, so the view never shows values left
                // over from an earlier load.
                if (AnnualBenefitSummaryDataModel.Count > 0)
                {
                    try
                    {
                        CustomObservableCollection<AnnualBenefitSummaryData> benefitSummaryDataModelList = new CustomObservableCollection<AnnualBenefitSummaryData>(AnnualBenefitSummaryDataModel);

                        if (SessionManager.Instance.hasPersonType(PersonTypes.Participant.ToString()) && !ObjSessionModel.isRetiree)
                        {
                            decimal max = 0;
                            // Only rows with positive years are considered. The Max call is
                            // guarded because Max on an empty sequence throws. With no positive
                            // rows, max stays 0 and is shown as "0".
                            var maxHealth = benefitSummaryDataModelList.Where(r => r.RetireeHealthYears > 0);
                            if (maxHealth != null && maxHealth.ToList().Count() > 0)
                            {
                                max = maxHealth.Max(r => r.RetireeHealthYears);
                            }
                            // Example: hours of 300.25, 0 and 150 sum to 450.25, which "N1" shows
                            // as "450.3". Years of 2.5, 0 and 4 give a max of 4, which "0.#" shows
                            // as "4", while 2.5 would stay "2.5". The "N1" format also adds the
                            // culture's thousands separator.
                            decimal value = benefitSummaryDataModelList.Sum(w => w.RetireeHealthHours);
                            PensionModel.HealthHours = string.Format("{0:N1}", value);
                            PensionModel.HealthYears = max.ToString("0.#");
                        }
                        else
                        {
                            PensionModel.HealthHours = "0";
                            PensionModel.HealthYears = "0";
                        }

                    }
                    catch (Exception ex)
                    {
                        PensionModel.HealthHours = "0";
                        PensionModel.HealthYears = "0";
                        AlertHandler.Instance.SendMessage(new AlertModel
                        {
                            Title = "Retiree Health Eligibility",
                            Message = StringResources.ALERT_WENT_WRONG,
                        });
                        IsBusy = false;
                    }
                }
                else
                {
                    PensionModel.HealthHours = "0";
                    PensionModel.HealthYears = "0";
                }

                // Cleared here for both the success and the caught-failure paths.
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }

        }

        public async Task GetPensionSummary()
        {

            IsBusy = true;

            // The employee id from the session selects the record through the query string.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Retirement/Employee?empId=" + ObjSessionModel.empId.ToString(), StringResources.ALERT_TITLE_FAQ);
            if (response != null)
            {
                var responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                // This replaces the whole model and raises PensionModel's change notification.
                // Health values computed before this call are lost, which is another reason this
                // must run before GetAnnualBenefitSummary.
                PensionModel = JsonConvert.DeserializeObject<PensionModel>(responseString);
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Opens the web home page outside the app.
        /// </summary>
        private static void OnTapped_MoreInfo(object sender)
        {
            Device.OpenUri(new Uri(ApplicationConfig.WebHomeUrl));
        }

        /// <summary>
        /// This is kept apart from the constructor subscriptions, so the caller has to invoke it
        /// before the no-app alert can appear. The alert has an empty title.
        /// </summary>
        public void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<string>("AlertSignificantMilestones", "AlertSignificantMilestonesNoApp", (sender) =>
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = "",
                    Message = StringResources.ALERT_FORM_NO_APP_DOCUMENT
                });

            }, null);
        }

        private void OnSignificantMilestonesClicked(object sender)
        {
            // This method never clears the busy flag. The "SetBusyFalse" message handled in the
            // constructor is what turns it off.
            IsBusy = true;

            FormsModel sigMilestoneFormModel = new FormsModel("Significant Milestones", ApplicationConfig.WebHomeUrl + "/assets/files/yourbenefits/pensionIAP/RetireProcess-SignificantMilestones.pdf",
                    true, true);

            // Spaces and double quotes are stripped from the title, so "Significant Milestones"
            // becomes "SignificantMilestones.pdf".
            string filename = sigMilestoneFormModel.Title.Replace(" ", "").Replace("\"", "").Trim() + ".pdf";
            // The third argument is the MessagingCenter tag that the subscriptions in this class
            // listen for.
            DependencyService.Get<IDownloadManager>().DownloadFile(sigMilestoneFormModel.FilePath, filename, "AlertSignificantMilestones");
        }

        public async Task PageVisit()
        {
            IsBusy = true;

            PageVisit pageVisit = new PageVisit
            {
                VisitType = "PENSION",
            };

            // The page visit is posted as a JSON body with the type "PENSION".
            var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(pageVisit), "/Account/AuditPageVisit", "Audit Page Visit", false);
            if (response != null)
            {
                // The old value is deleted before the new one is saved, so the flag ends up as
                // exactly "true". This only happens when the audit call returned a response.
                await storageService.Delete_Value("pensionVisit");
                await storageService.Save_Value("pensionVisit", "true");
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
    }
}
