/*
 * Supplies the contact screen. The constructor fills fixed contact details, and OnContactus turns
 * command parameters into tel: and mailto: launches. GetHolidays loads holidays from the service,
 * keeps the active ones for the current year in HolidaySource, and sets
 * IsReadyToLoadOfficeClosures. LoadOfficeClosure then builds a StackLayout of description and date
 * rows from HolidaySource, so it shows closures only after GetHolidays has filled the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using Newtonsoft.Json;
using System.Linq;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Utility;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    public class ContactPageModel : BasePageModel
    {

        #region Declaration

        private ContactModel _ContactDetails;

        private bool _loaded;
        private List<Holiday> _holidaySource;
        /// <summary>
        /// Becomes true once the holiday request gets any response, even an empty one, and nothing
        /// in this class sets it back to false.
        /// </summary>
        public bool IsReadyToLoadOfficeClosures { get; set; }
        private StackLayout _officeClosureContent;
        #endregion

        #region View Model Declaration

        public ContactModel ContactDetails
        {
            get { return _ContactDetails; }
            set
            {
                _ContactDetails = value;
                OnPropertyChanged(nameof(ContactDetails));
            }
        }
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
        public List<Holiday> HolidaySource
        {
            get
            {
                return _holidaySource;
            }
            set
            {
                _holidaySource = value;
                OnPropertyChanged(nameof(HolidaySource));
            }
        }
        public StackLayout OfficeClosureContent
        {
            get { return _officeClosureContent; }
            set
            {
                _officeClosureContent = value;
                OnPropertyChanged(nameof(OfficeClosureContent));
            }
        }

        public ICommand ContactusCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }

        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        /// <summary>
        /// All contact text is fixed here. The closures heading uses the device clock's year at
        /// construction time, so it can differ from the year filter in GetHolidays if the page
        /// model outlives a year change.
        /// </summary>
        public ContactPageModel()
        {
            ContactusCommand = new Command(OnContactus);
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            NavigationPageTitle = "Contact Us";
            ContactDetails = new ContactModel()
            {
                HoursofOperation = "6 am to 6 pm (Pacific Time)",
                Year = "Office Closures  -  " + DateTime.Now.Year.ToString()
            };
            // Starts as an empty list so LoadOfficeClosure can be called before GetHolidays
            // without a null list.
            this.HolidaySource = new List<Holiday>();

            // The same PSC dial constant appears in the displayed phone text and in the
            // OnContactus dial actions, so changing it affects both.
            ContactDetails.Service = new ServiceCenter("Participant Services Center",
                                                       "(555) 010-0100 / " + StringResources.DIAL_CONTACTUS_PSC,
                                                       StringResources.MAIL_CONTACTUS_PSC,
                                                       "Fax: (555) 010-0199");

            ContactDetails.MailAddress = new ServiceCenter("Sample City Mailing Address",
                                                           "Example Benefit Trust",
                                                           "P O Box 0000 Sample City",
                                                           "ST 00000-0000");

            ContactDetails.OfficeAddress = new ServiceCenter("Sample City Office",
                                                             "100 Example Avenue",
                                                             "Sample City, ST 00000-0001",
                                                             "(555) 010-0100");

            ContactDetails.NewYorkAddress = new ServiceCenter("Harbor City Office",
                                                             "200 Sample Street, Suite 1A",
                                                             "Harbor City, ST 00000",
                                                             StringResources.DIAL_VISITUS_NY);
            this.Loaded = true;
        }
        /// <summary>
        /// Contact us button action.
        /// </summary>
        /// <param name="obj">Type of service.</param>
        private void OnContactus(object obj)
        {
            // Each recognised parameter opens a URI built from a StringResources constant.
            // "VisitUsDialCA" dials the same PSC number as "ContactUsDialPSC", unknown values do
            // nothing, and a null parameter throws on ToString.
            string action = obj.ToString();
            switch (action)
            {
                case "ContactUsDialPSC":
                    Device.OpenUri(new Uri(string.Format("tel:{0}", StringResources.DIAL_CONTACTUS_PSC)));
                    break;
                case "VisitUsDialCA":
                    Device.OpenUri(new Uri(string.Format("tel:{0}", StringResources.DIAL_CONTACTUS_PSC)));
                    break;
                case "VisitUsDialNY":
                    Device.OpenUri(new Uri(string.Format("tel:{0}", StringResources.DIAL_VISITUS_NY)));
                    break;
                case "ContactUsEmailPSC":
                    Device.OpenUri(new Uri(string.Format("mailto:{0}", StringResources.MAIL_CONTACTUS_PSC)));
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Loads the office closures.
        /// </summary>
        /// <returns>The office closure in StackLayout</returns>
        public StackLayout LoadOfficeClosure()
        {
            // Builds a fresh layout on each call. An empty HolidaySource returns an empty
            // StackLayout, and each holiday becomes one horizontal row with its description on the
            // left and FormattedDate on the right.
            StackLayout _holidayClosureList = new StackLayout();

            if (HolidaySource.Count > 0)
            {
                foreach (var holidayItem in HolidaySource)
                {
                    StackLayout _holidayItemContent = new StackLayout();
                    _holidayItemContent.Orientation = StackOrientation.Horizontal;
                    _holidayItemContent.HorizontalOptions = LayoutOptions.FillAndExpand;

                    var _holidayItem = new Label()
                    {
                        Text = holidayItem.Description,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.End
                    };
                    // Styles are looked up by key in the application resources and cast to Style,
                    // so the keys "LabelLeftXSmall" and "LabelRightXSmall" must be defined there.
                    _holidayItem.Style = (Style)Application.Current.Resources["LabelLeftXSmall"];

                    var _holidayDate = new Label()
                    {
                        Text = holidayItem.FormattedDate,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.End
                    };
                    _holidayDate.Style = (Style)Application.Current.Resources["LabelRightXSmall"];

                    _holidayItemContent.Children.Add(_holidayItem);
                    _holidayItemContent.Children.Add(_holidayDate);
                    _holidayClosureList.Children.Add(_holidayItemContent);
                }
            }
            return _holidayClosureList;

        }

        public async Task<bool> GetHolidays()
        {
            // IsBusy is cleared on both the response and null branches before returning.
            IsBusy = true;

            var holidayResponse = await CaldazaServiceHandler.HttpClientGetAsync("/Holiday/Holidays", "Contact Page");
            if (holidayResponse != null)
            {
                var holidayContent = await holidayResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                // A JSON body of null or a null string leaves the previous HolidaySource in place
                // but still marks the closures ready.
                if (holidayContent != null && holidayContent != "null")
                {
                    // Only active holidays whose FormattedHolidayYear string equals the current
                    // year, as DateTime.Now.Year.ToString(), are kept. A holiday from another year
                    // is dropped even if it is active.
                    var holidayList = JsonConvert.DeserializeObject<List<Holiday>>(holidayContent).Where(x => x.IsActive == true && x.FormattedHolidayYear == DateTime.Now.Year.ToString()).ToList();
                    HolidaySource = holidayList;
                }
                IsReadyToLoadOfficeClosures = true;
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
            // Returns the property rather than a per-call result, so after one successful call
            // later failed calls still return true.
            return IsReadyToLoadOfficeClosures;

        }
    }
}
