using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CheckBox = CALDAZA.UI.Mobile.Models.CheckBox;


namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    internal class NotificationPageModel : Common.BasePageModel
    {
        public List<NotificationModel> FilterNotificationList;

        CheckBox _selectAllCheckBox { get; set; }
        public CheckBox SelectAllCheckBox
        {
            get
            {
                return _selectAllCheckBox;
            }
            set
            {
                _selectAllCheckBox = value;
                OnPropertyChanged(nameof(SelectAllCheckBox));
            }
        }

        private bool _loaded;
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

        public ICommand SelectAllCommand { get; set; }
        private ObservableCollection<NotificationModel> _originalNotificationList;
        private ObservableCollection<NotificationModel> _notificationList;
        public ObservableCollection<NotificationModel> NotificationList
        {
            get { return _notificationList; }
            set
            {
                if (_notificationList == value)
                    return;
                _notificationList = value;
                OnPropertyChanged(nameof(NotificationList));
            }
        }

        private List<NotificationTypeModel> _notificationTypeList;
        public List<NotificationTypeModel> NotificationTypeList
        {
            get { return _notificationTypeList; }
            set
            {
                if (_notificationTypeList != value)
                {
                    _notificationTypeList = value;
                    OnPropertyChanged(nameof(NotificationTypeList));
                }
            }
        }

        private bool _noNotification;
        public bool NoNotification
        {
            get
            {
                return _noNotification;
            }
            set
            {
                _noNotification = value;
                IsShowingNotificationList = !_noNotification;
                OnPropertyChanged(nameof(NoNotification));
            }
        }

        private bool _isShowingNotificationList;
        public bool IsShowingNotificationList
        {
            get
            {
                return _isShowingNotificationList;
            }
            set
            {
                if (_isShowingNotificationList != value)
                {
                    _isShowingNotificationList = value;
                    OnPropertyChanged(nameof(IsShowingNotificationList));
                }
            }
        }

        private bool _haveNotifications;
        public bool HaveNotifications
        {
            get
            {
                return _haveNotifications;
            }
            set
            {
                if (_haveNotifications != value)
                {
                    _haveNotifications = value;
                    OnPropertyChanged(nameof(HaveNotifications));
                }
            }
        }

        private int _notificationTypeSelectedIndex;
        public int NotificationTypeSelectedIndex
        {
            get { return _notificationTypeSelectedIndex; }
            set
            {
                if (value >= 0)
                {
                    _notificationTypeSelectedIndex = value;

                    if (NotificationTypeList != null)
                    {
                        NotificationTypeModel notificationType = NotificationTypeList[_notificationTypeSelectedIndex];

                        if (_originalNotificationList != null)
                        {
                            if (notificationType.NotificationId == -1)
                            {
                                NotificationList = _originalNotificationList;
                            }
                            else
                            {
                                var tempNotificationList = _originalNotificationList.Where((x) => x.TypeId == notificationType.NotificationId);
                                NotificationList = new ObservableCollection<NotificationModel>(tempNotificationList);
                            }
                            ShowNoNotifications();
                        }

                    }
                    UnSelectSelectAll();
                    OnPropertyChanged(nameof(NotificationTypeSelectedIndex));
                }
            }
        }

        private bool _isRead;
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
                OnPropertyChanged(nameof(IsRead));
            }
        }

        private bool _enableMarkAsReadAndUnRead;
        [JsonIgnore]
        public bool EnableMarkAsReadAndUnRead
        {
            get
            {
                return _enableMarkAsReadAndUnRead;
            }
            set
            {
                if (_enableMarkAsReadAndUnRead != value)
                {
                    _enableMarkAsReadAndUnRead = value;
                    OnPropertyChanged(nameof(EnableMarkAsReadAndUnRead));
                }
            }
        }

        public ICommand MenuCommand { get; set; }
        public ICommand HeaderCommand { get; set; }
        public ICommand MarkAsReadCommand { get; set; }
        public ICommand MarkAsUnReadCommand { get; set; }

        public NotificationPageModel()
        {
            SetTabIcons("Notification");

            FilterNotificationList = new List<NotificationModel>();

            _originalNotificationList = new ObservableCollection<NotificationModel>();

            NotificationList = new ObservableCollection<NotificationModel>();

            MenuCommand = new Command(OnMenuTap);
            HeaderCommand = new Command(OnMenuTap);

            SelectAllCheckBox = new CheckBox();
            SelectAllCommand = new Command(UpdateAll);

            MarkAsReadCommand = new Command(MarkAsRead);
            MarkAsUnReadCommand = new Command(MarkAsUnRead);
            EnableMarkAsReadAndUnRead = false;

            Loaded = true;
        }

        public void Subscribe()
        {
            MessagingCenter.Subscribe<string>("CheckBox", "IsChecked", (sender) =>
            {
                SelectAllCheckBox.IsChecked = NotificationList.Count > 0 && NotificationList.All((x) => x.Checkbox.IsChecked);
            }, null);

            MessagingCenter.Subscribe<string>("MarkAsReadAndUnRead", "Enable", (sender) =>
            {
                EnableMarkAsReadAndUnRead = NotificationList.Where((x) => x.Checkbox.IsChecked).ToList().Count > 0;
            }, null);
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<string>("CheckBox", "IsChecked");
            MessagingCenter.Unsubscribe<string>("MarkAsReadAndUnRead", "Enable");
        }

        public async Task GetNotificationTypes()
        {
            IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Cached/NotificationTypes", this.PageTitle);
            if (response != null)
            {
                var responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                var notificationTypes = JsonConvert.DeserializeObject<List<NotificationTypeModel>>(responseString);

                NotificationTypeModel all = new NotificationTypeModel() { NotificationId = -1, Type = "All", Description = "Description" };
                notificationTypes.Insert(0, all);

                NotificationTypeList = notificationTypes;
                IsBusy = false;

            }
            else
            {
                IsBusy = false;
            }
        }

        public async Task GetAllNotification()
        {
            IsBusy = true;

            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Notification/Employee?empId=" + ObjSessionModel.empId.ToString(), StringResources.ALERT_TITLE_FAQ);
            if (response != null)
            {
                var responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                var notificationList = JsonConvert.DeserializeObject<ObservableCollection<NotificationModel>>(responseString);

                if (notificationList.Count > 0)
                {
                    HaveNotifications = true;
                    NoNotification = false;
                    notificationList[0].TopLineVisible = notificationList[notificationList.Count - 1].BottomLineVisible = false;
                }
                else
                {
                    HaveNotifications = false;
                    NoNotification = true;
                }
                Subscribe();

                _originalNotificationList = notificationList;
                NotificationList = notificationList;

                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }

            if (NotificationTypeList.Count > 0)
            {
                NotificationTypeSelectedIndex = 0;
            }

        }

        void ShowNoNotifications()
        {
            NoNotification = !(NotificationList.Count > 0);
        }

        void UnSelectSelectAll()
        {
            SelectAllCheckBox.IsChecked = false;
            UpdateUi(SelectAllCheckBox.IsChecked);
        }

        void UpdateAll(object obj)
        {
            SelectAllCheckBox.IsChecked = !SelectAllCheckBox.IsChecked;
            UpdateUi(SelectAllCheckBox.IsChecked);
        }

        void MarkAsRead()
        {
            if (EnableMarkAsReadAndUnRead)
            {
                UpdateNotificationStatus(true);
            }
        }

        void MarkAsUnRead()
        {
            if (EnableMarkAsReadAndUnRead)
            {
                UpdateNotificationStatus(false);
            }
        }

        async void UpdateNotificationStatus(bool isRead)
        {
            IsBusy = true;

            FilterNotificationList = NotificationList.Where((x) => x.Checkbox.IsChecked).Select((y) => { y.IsRead = isRead; return y; }).ToList();
            if (FilterNotificationList.Count == 0)
            {
                IsBusy = false;
                return;
            }
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(FilterNotificationList), "/Notification/UpdateNotification", StringResources.ALERT_TITLE_FORGOTPASSWORD, true);
            if (response != null)
            {
                foreach (var notification in NotificationList)
                {
                    if (FilterNotificationList.Any((item) => item.Id == notification.Id))
                    {
                        notification.IsRead = isRead;
                        notification.Checkbox.IsChecked = false;
                        notification.Checkbox.IsUnChecked = true;

                        foreach (var originalNotification in _originalNotificationList.Where((originalNotification) => originalNotification.Id == notification.Id))
                        {
                            originalNotification.IsRead = notification.IsRead;
                        }

                    }
                }

                if (!NotificationList.Any((nItem) => nItem.Checkbox.IsChecked))
                {
                    SelectAllCheckBox.IsChecked = false;
                    SelectAllCheckBox.IsUnChecked = true;
                }

                UpdateNotificationCount();
            }

            IsBusy = false;
        }

        void UpdateNotificationCount()
        {
            int count = _originalNotificationList.Where((x) => !(x.IsRead)).ToList().Count;
            if (SessionManager.Instance.Properties.ContainsKey("SessionModel") && SessionManager.Instance.Properties["SessionModel"] != null)
            {
                ObjSessionModel = (SessionModel)SessionManager.Instance.Properties["SessionModel"];
                SessionManager.Instance.Properties["SessionModel"] = ObjSessionModel;
                RefetchSessionModel();
            }
        }

        void UpdateUi(bool isChecked)
        {
            if (NotificationList != null)
            {
                ObservableCollection<NotificationModel> tempObservableCollection = new ObservableCollection<NotificationModel>(NotificationList.Select((y) => { y.Checkbox.IsChecked = isChecked; return y; }).ToList());
                NotificationList = tempObservableCollection;

                EnableMarkAsReadAndUnRead = isChecked;
            }
        }
    }
}
