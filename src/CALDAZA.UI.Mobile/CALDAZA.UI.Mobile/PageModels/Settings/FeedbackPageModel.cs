/*
 * Backs a feedback form with a tapped rating, a topic chosen from a server-supplied list, and a
 * free-text comment. GetFeedbackTypes fills FeedbackTypes, and the topic picked from it reaches
 * LSelectedCategory. OnFeedbackSubmit validates the rating, topic and comment, copies them with
 * the session's employee id into ObjFeedbackRequest, and posts it as JSON. On success it replaces
 * the app's main page and raises a success alert. IsBusy is set around both server calls and
 * cleared on success and failure alike.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    class FeedbackPageModel : BasePageModel
    {
        private bool _loaded;
        private int _rating;
        private List<FeedbackTypeModel> _feedbackTypes;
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
        public int Rating
        {
            get
            {
                return _rating;
            }

            set
            {
                _rating = value;
                OnPropertyChanged(nameof(Rating));
            }
        }
        public List<FeedbackTypeModel> FeedbackTypes
        {
            get
            {
                return _feedbackTypes;
            }
            set
            {
                _feedbackTypes = value;
                OnPropertyChanged(nameof(FeedbackTypes));
            }
        }
        /// <summary>
        /// Held as object and cast to FeedbackTypeModel on submit, so anything else stored here
        /// throws there; null is stopped earlier by IsInputValid.
        /// </summary>
        public object LSelectedCategory { get; set; }
        private int _categorySelectedIndex { get; set; }
        public int CategorySelectedIndex
        {
            get
            {
                return _categorySelectedIndex;
            }
            set
            {
                _categorySelectedIndex = value;
                OnPropertyChanged(nameof(CategorySelectedIndex));
            }

        }
        public FeedbackRequest ObjFeedbackRequest { get; set; }
        public ICommand TapCommand { get; set; }
        public ICommand FeedbackSubmitCommand { get; set; }

        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        public FeedbackPageModel(INavigation navigation)
        {
            Navigation = navigation;
            // The command parameter is turned into text and parsed, so a parameter of "4" sets
            // Rating to 4, and a non-numeric one throws.
            TapCommand = new Command(x =>
            {
                Rating = int.Parse(x.ToString());
            });
            FeedbackSubmitCommand = new Command(OnFeedbackSubmitClick);
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            ObjFeedbackRequest = new FeedbackRequest();
            FeedbackTypes = new List<FeedbackTypeModel>();
            NavigationPageTitle = "FeedBack";
            // Zero means no rating yet, and IsInputValid refuses it.
            Rating = 0;
            Loaded = true;
        }
        private void OnFeedbackSubmitClick()
        {
            OnFeedbackSubmit();
        }
        /// <summary>
        /// Nothing is sent unless IsInputValid passes, and in that case it has already shown the
        /// relevant alert.
        /// </summary>
        public async void OnFeedbackSubmit()
        {
            if (IsInputValid())
            {
                IsBusy = true;
                // FeedBackComment is not assigned here; it is sent as it already stands on
                // ObjFeedbackRequest, which IsInputValid has checked is non-empty.
                ObjFeedbackRequest.Rating = Rating;
                ObjFeedbackRequest.FeedBackTypeId = ((FeedbackTypeModel)LSelectedCategory).FeedbackTypeID;
                // The session's employee id is converted to the integer UserId the request
                // carries.
                ObjFeedbackRequest.UserId = Convert.ToInt32(ObjSessionModel.empId);
                ObjFeedbackRequest.FeedBackType = ((FeedbackTypeModel)LSelectedCategory).FeedbackType;
                ObjFeedbackRequest.Description = ((FeedbackTypeModel)LSelectedCategory).Description;

                // A null response is treated as failure: the form stays as it is and only the busy
                // flag is cleared.
                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(ObjFeedbackRequest), "/Feedback/InsertFeedBack", StringResources.ALERT_TITLE_FEEDBACK, false);
                if (response != null)
                {
                    IsBusy = false;

                    MorePage page = new MorePage();
                    NavigationPage.SetHasNavigationBar(page, false);
                    // A fresh NavigationPage rooted at MorePage becomes the main page, so this
                    // form is no longer on any back stack.
                    Application.Current.MainPage = new NavigationPage(page);
                    AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_FEEDBACK_SUCCESSFUL));
                }
                else
                {
                    IsBusy = false;
                }

            }
        }
        /// <summary>
        /// Checks run in the order rating, topic, comment, and only the first failure is alerted.
        /// For example, with Rating 0 and no topic, only the rating alert appears.
        /// </summary>
        private bool IsInputValid()
        {
            if (Rating != 0)
            {
                if (LSelectedCategory != null)
                {
                    if (!string.IsNullOrEmpty(ObjFeedbackRequest.FeedBackComment))
                    {
                        return true;
                    }
                    else
                    {
                        AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_FEEDBACK_COMMENT));
                        return false;
                    }
                }
                else
                {
                    AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_FEEDBACK_TOPIC));
                    return false;
                }
            }
            else
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_FEEDBACK_RATING));
                return false;
            }
        }
        public async Task GetFeedbackTypes()
        {
            IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Feedback/FeedBackTypeList", StringResources.ALERT_TITLE_FEEDBACK);
            if (response != null)
            {
                // The whole response body is read as text and deserialized into the list before
                // filtering.
                FeedbackTypes = JsonConvert.DeserializeObject<List<FeedbackTypeModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                // Only types whose Description equals the literal, ignoring case under the current
                // culture, are kept. If none match, the topic list is empty and submission cannot
                // pass the topic check.
                FeedbackTypes = FeedbackTypes.FindAll(x => string.Equals(x.Description, "Website/Mobile Feedback", StringComparison.CurrentCultureIgnoreCase));
                IsBusy = false;
            }
            else
            {
                // On a null response FeedbackTypes keeps its previous contents, which is the empty
                // list set in the constructor on first load.
                IsBusy = false;
            }
        }
    }
}
