/*
 * Backs the home screen. It marks Home as the selected menu, loads the flash-message settings and
 * then the user's address from the service, and exposes them as bindable properties.
 * GetFlashMessagePageSettings reads a list of key/value settings and maps three known keys onto
 * the enabled flag, the text and the title. Dismissing the flash message can show an
 * incorrect-address dialog, using the address that was loaded after the settings.
 */
using System;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Pages.Authentication;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Pages.Common;
using System.Collections.Generic;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Application = Xamarin.Forms.Application;

namespace CALDAZA.UI.Mobile.PageModels.Common
{
    internal class HomePageModel : BasePageModel
    {
        bool _loaded = false;
        bool _IsShowFlashMessage;
        List<FlashMessageSetting> _flashMessage;
        string _flashMessageText = "";
        string _flashMessageTitle = "";
        public bool Loaded
        {
            get => _loaded; set
            {
                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }

        /// <summary>
        /// Null until GetAddress succeeds; read when the flash message is cancelled.
        /// </summary>
        public Address addressDetails { set; get; }

        public bool IsShowFlashMessage
        {
            set
            {
                _IsShowFlashMessage = value; OnPropertyChanged("IsShowFlashMessage");
            }
            get
            {
                return _IsShowFlashMessage;
            }
        }
        public List<FlashMessageSetting> FlashMessageSettingList
        {
            set
            {
                _flashMessage = value; OnPropertyChanged("FlashMessageSettingList");
            }
            get
            {
                return _flashMessage;
            }
        }
        public string FlashMessageText
        {
            set
            {
                _flashMessageText = value; OnPropertyChanged("FlashMessageText");
            }
            get
            {
                return _flashMessageText;
            }
        }
        public string FlashMessageTitle
        {
            set
            {
                _flashMessageTitle = value; OnPropertyChanged("FlashMessageTitle");
            }
            get
            {
                return _flashMessageTitle;
            }
        }
        public ICommand MenuCommand { set; get; }

        public ICommand AnnouncementNextPreviousCommand { set; get; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand FlashMessageCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        public ICommand DynamicNotificationConfirmCommand { get; set; }
        public ICommand DynamicNotificationPagingCommand { get; set; }
        public ICommand DynamicNotifiationAcknowlegementCommand { set; get; }
        public ICommand DynamicNotifiationDisableCommand { set; get; }
        /// <summary>
        /// Stores Home as the selected menu in the application properties and hides the home
        /// button, with the disabled home icon, because this is the home screen.
        /// </summary>
        public HomePageModel(INavigation navigation)
        {
            Navigation = navigation;
            ShowHomeButton = false;
            Application.Current.Properties["SelectedMenu"] = "Home";
            HomeIcon = ImageConstants.HomeDisbabled;
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            FlashMessageCommand = new Command(OnFlashMessageCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            DynamicNotificationConfirmCommand = new Command(OnDynamicNotificationConfirmCommand);
            DynamicNotificationPagingCommand = new Command(OnDynamicNotificationPagingCommand);
            DynamicNotifiationAcknowlegementCommand = new Command(OnDynamicNotifiationAcknowlegementCommand);
            DynamicNotifiationDisableCommand = new Command(OnDynamicNotifiationDisableCommand);
            Loaded = true;
        }
        /// <summary>
        /// The command parameter picks the action: the string Cancel hides the message and may
        /// prompt about the address, and any other value shows the message. A null parameter throws
        /// on ToString.
        /// </summary>
        void OnFlashMessageCommand(object obj)
        {
            if (obj.ToString() == "Cancel")
            {
                IsShowFlashMessage = false;
                if (IsParticipant)
                {
                    // The dialog appears only for a participant whose address has been loaded and
                    // is flagged bad. Otherwise closing the message does nothing more.
                    if (addressDetails != null)
                    {
                        if (addressDetails.IsBadAddress)
                            DependencyService.Get<IIncorrectAddressDialog>().ShowDialog("Incorrect Address",
                       "Your address has been flagged as ‘Incorrect’ in our system. Click ‘Ok’ to review your address.",
                       "Ok","");
                      
                    }
                }
            }
            else
            {
                IsShowFlashMessage = true;
            }
        }
          #region get flash message settings
        public async Task GetFlashMessagePageSettings()
        {
            // Hidden first, so a failed or empty load leaves no message showing.
            IsShowFlashMessage = false;
            IsBusy = true;
            CaldazaResponseMessage response = new CaldazaResponseMessage();
            response = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration/MobileAppFlashPageSetting");
            if (response != null)
            {
                var result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                // A body of the literal text null means there are no settings, and then the
                // address is not fetched either.
                if (result != null && result != "null")
                {
                    try
                    {
                        FlashMessageSettingList = JsonConvert.DeserializeObject<List<FlashMessageSetting>>(result);
                        foreach (FlashMessageSetting item in FlashMessageSettingList)
                        {
                            // Keys are trimmed and must match exactly. Unknown keys are ignored,
                            // and a later duplicate key overwrites an earlier one. The enabled
                            // value must parse as a boolean such as true or False, or Convert
                            // throws.
                            switch (item.Key.Trim())
                            {
                                case "FLASH_MESSAGE_ENABLED":
                                    IsShowFlashMessage = Convert.ToBoolean(item.value.Trim());
                                    break;
                                case "FLASH_MESSAGE":
                                    // Single quotes become double quotes, so 'Note' is shown as
                                    // "Note".
                                    FlashMessageText = item.value.Trim().Replace("'", "\"");
                                    break;
                                case "FLASH_MESSAGE_TITLE":
                                    FlashMessageTitle = item.value.Trim();
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parsing failure leaves this method before GetAddress runs and before
                        // IsBusy is cleared.
                        throw ex;
                    }
                    // The address is fetched only after the settings were read without error.
                    // GetAddress clears IsBusy itself, and the next line clears it again.
                    await GetAddress();
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        #endregion
        #region get address
        /// <summary>
        /// Also called from GetFlashMessagePageSettings. A null response leaves addressDetails
        /// unchanged. A body of the literal text null deserializes to null and clears it.
        /// </summary>
        public async Task GetAddress()
        {
            IsBusy = true;
            var response = await CaldazaServiceHandler.HttpClientGetAsync(string.Format("/Account/Address"), StringResources.ALERT_TITLE_ADDRESS);
            if (response != null)
            {
                var result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                addressDetails = JsonConvert.DeserializeObject<CALDAZA.UI.Mobile.Models.Address>(result);
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
