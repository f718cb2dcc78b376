/*
 * Drives a searchable FAQ screen. GetFaqs loads every FAQ into FaqList, and GetCategoryQuestions
 * fills a category picker behind a local "All" entry. Choosing a category fetches its
 * subcategories, whose ids narrow FaqList into _filterFaqsList. Faqs is the collection the view
 * shows, and each selection or search replaces it with FaqList, the filtered list, or a
 * case-insensitive text match over one of them. GetFaqs should finish before categories are
 * picked, because every filter reads FaqList, which starts empty. CheckSearchResult runs after
 * these changes to set the empty-result flag and the separator color.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    public class FaqPageModel : BasePageModel
    {

        private string _searchText;
        private int _categoryId;
        private bool _isVisibleSubCategory;
        private bool _isEnabledCategory;
        private bool _loaded;
        private List<CategoryQuestions> _categoryQuestionsList;
        private List<SubCategoryQuestions> _subCategoryQuestionsList;
        /// <summary>
        /// Ids of the current subcategory list, including the 0 of its prepended "All" entry; FAQs
        /// whose FaqId is in this list make up the category filter.
        /// </summary>
        List<int> _subCategoryIDs = new List<int>();
        private object _selectedCategoryQuestion;
        private object _selectedSubCategoryQuestion;
        private string _categoryQuestionSelectedText;
        private string _subCategoryQuestionSelectedText;
        private bool _noResultFound;
        private string _separatorColor;


        /// <summary>
        /// FAQs narrowed by category or subcategory but not by search text; OnFaqSearch searches
        /// inside it when a real category is chosen and it is not empty.
        /// </summary>
        ObservableCollection<FaqModel> _filterFaqsList = new ObservableCollection<FaqModel>();
        public ICommand ListRowTapped { get; set; }
        public ICommand FaqSearchCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        /// <summary>
        /// Full unfiltered FAQ set; it is the source of every filter and the fallback display list.
        /// </summary>
        public ObservableCollection<FaqModel> FaqList { get; set; }
        private ObservableCollection<FaqModel> _faqs { get; set; }
        private bool _isShowNavigationbar { get; set; }
        public bool IsShowNavigationbar
        {
            get
            {
                return _isShowNavigationbar;
            }
            set
            {
                _isShowNavigationbar = value;
                OnPropertyChanged(nameof(IsShowNavigationbar));
            }
        }

        public bool IsVisibleSubCategory
        {
            get
            {
                return _isVisibleSubCategory;
            }
            set
            {
                _isVisibleSubCategory = value;
                OnPropertyChanged(nameof(IsVisibleSubCategory));
            }
        }

        public bool IsEnabledCategory
        {
            get
            {
                return _isEnabledCategory;
            }
            set
            {
                _isEnabledCategory = value;
                OnPropertyChanged(nameof(IsEnabledCategory));
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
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

        public int CategoryId
        {
            get
            {
                return _categoryId;
            }

            set
            {
                _categoryId = value;
                OnPropertyChanged(nameof(CategoryId));
            }
        }

        /// <summary>
        /// Bound display list; it is reassigned rather than mutated, so each change raises one
        /// PropertyChanged for the whole collection.
        /// </summary>
        public ObservableCollection<FaqModel> Faqs
        {
            get
            {
                return _faqs;
            }

            set
            {
                _faqs = value;
                OnPropertyChanged(nameof(Faqs));
            }
        }

        public List<CategoryQuestions> CategoryQuestionsList
        {
            get
            {
                return _categoryQuestionsList;
            }

            set
            {
                _categoryQuestionsList = value;
                OnPropertyChanged(nameof(CategoryQuestionsList));
            }
        }

        public List<SubCategoryQuestions> SubCategoryQuestionsList
        {
            get
            {
                return _subCategoryQuestionsList;
            }

            set
            {
                _subCategoryQuestionsList = value;
                OnPropertyChanged(nameof(SubCategoryQuestionsList));
            }
        }

        public object SelectedCategoryQuestion
        {
            get { return _selectedCategoryQuestion; }
            // A non-null value runs OnCategoryQuestionSelected before the change is announced, so
            // assigning it in code filters exactly like a user pick; the value must be a
            // CategoryQuestions or the cast throws.
            set
            {
                _selectedCategoryQuestion = value;
                if (_selectedCategoryQuestion != null)
                {
                    OnCategoryQuestionSelected((CategoryQuestions)SelectedCategoryQuestion);
                }

                OnPropertyChanged(nameof(SelectedCategoryQuestion));
            }
        }
        public object SelectedSubCategoryQuestion
        {
            get { return _selectedSubCategoryQuestion; }
            set
            {
                _selectedSubCategoryQuestion = value;
                if (_selectedSubCategoryQuestion != null)
                {
                    OnSubCategoryQuestionSelected((SubCategoryQuestions)SelectedSubCategoryQuestion);
                }
                OnPropertyChanged(nameof(SelectedSubCategoryQuestion));
            }
        }

        public string CategoryQuestionSelectedText
        {
            get
            {
                return _categoryQuestionSelectedText;
            }
            set
            {
                _categoryQuestionSelectedText = value;
                OnPropertyChanged(nameof(CategoryQuestionSelectedText));
            }
        }
        public string SubCategoryQuestionSelectedText
        {
            get
            {
                return _subCategoryQuestionSelectedText;
            }
            set
            {
                _subCategoryQuestionSelectedText = value;
                OnPropertyChanged(nameof(SubCategoryQuestionSelectedText));
            }
        }

        public bool NoResultFound
        {
            get
            {
                return _noResultFound;
            }

            set
            {
                if (_noResultFound != value)
                {
                    _noResultFound = value;
                    OnPropertyChanged(nameof(NoResultFound));
                }
            }
        }

        public string SeparatorColor
        {
            get
            {
                return _separatorColor;
            }

            set
            {
                if (_separatorColor != value)
                {
                    _separatorColor = value;
                    OnPropertyChanged(nameof(SeparatorColor));
                }

            }
        }
        public bool IsWindows
        {
            get { return Device.RuntimePlatform == "UWP"; }
        }
        public bool IsNotWindows
        {
            get { return Device.RuntimePlatform != "UWP"; }
        }
        /// <summary>
        /// Starts with only the "All" category and a hidden, disabled subcategory picker; data
        /// arrives only when GetFaqs and GetCategoryQuestions are called.
        /// </summary>
        public FaqPageModel()
        {
            ListRowTapped = new Command(OnRowTapped);
            FaqSearchCommand = new Command(OnFaqSearch);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            MenuCommand = new Command(OnMenuTap);
            NavigationPageTitle = "FAQ";
            IsShowNavigationbar = false;

            CategoryQuestionsList = new List<CategoryQuestions>();
            FaqList = new ObservableCollection<FaqModel>();
            AddDefaultCategory();
            SubCategoryQuestionsList = new List<SubCategoryQuestions>();
            IsVisibleSubCategory = false;
            IsEnabledCategory = false;
            IsBusy = false;
            NoResultFound = false;
            SeparatorColor = "#696969";

            Loaded = true;
        }

        /// <summary>
        /// Id 0 is the "All" entry: it empties and hides the subcategory picker and shows the whole
        /// FaqList, reapplying any search text.
        /// </summary>
        public void OnCategoryQuestionSelected(CategoryQuestions obj)
        {
            if (obj.FaqId != 0)
            {
                // GetSubCategoryQuestions is async void, so it returns at its first await and the
                // lines below run before the new filter exists; when it finishes, its own
                // sub-selection reapplies the filter and the search.
                GetSubCategoryQuestions(obj.FaqId);
                IsVisibleSubCategory = true;
                if (!string.IsNullOrEmpty(SearchText))
                {
                    OnFaqSearch();
                }
            }
            else
            {
                SubCategoryQuestionsList = new List<SubCategoryQuestions>();
                IsVisibleSubCategory = false;
                Faqs = FaqList;
                if (!string.IsNullOrEmpty(SearchText))
                {
                    OnFaqSearch();
                }
                CheckSearchResult();
            }
        }
        /// <summary>
        /// A specific subcategory keeps the FAQs whose FaqId equals its own; the "All" subcategory
        /// (id 0) keeps every FAQ whose id is in _subCategoryIDs; null reuses the last filter.
        /// Search text, if any, is then applied to the result.
        /// </summary>
        public void OnSubCategoryQuestionSelected(SubCategoryQuestions obj)
        {
            if (obj != null)
            {
                if (obj.FaqId != 0)
                {
                    // Example: a subcategory with FaqId 7 leaves only FAQs with FaqId 7, and
                    // because this replaces _filterFaqsList, later searches look only within them.
                    _filterFaqsList = new ObservableCollection<FaqModel>(FaqList.Where(x => x.FaqId == obj.FaqId));
                    Faqs = _filterFaqsList;
                }
                else
                {
                    // Example: with _subCategoryIDs {0, 3, 5}, FAQs with FaqId 0, 3 or 5 are kept.
                    _filterFaqsList = new ObservableCollection<FaqModel>(FaqList.Where(r => _subCategoryIDs.Any(x => x == r.FaqId)));
                    Faqs = _filterFaqsList;
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        OnFaqSearch();
                    }
                }
            }
            else
            {
                Faqs = _filterFaqsList;
            }
            if (!string.IsNullOrEmpty(SearchText))
            {
                OnFaqSearch();
            }
            CheckSearchResult();
        }
        /// <summary>
        /// Appends the server's categories after the existing entries, so "All" stays at index 0;
        /// each further call appends the fetched categories again. A null response only clears
        /// IsBusy.
        /// </summary>
        public async Task GetCategoryQuestions()
        {
            IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/FAQ/FAQCategory", StringResources.ALERT_TITLE_FAQ);
            if (response != null)
            {
                List<CategoryQuestions> list = JsonConvert.DeserializeObject<List<CategoryQuestions>>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                CategoryQuestionsList = CategoryQuestionsList.Concat(list).ToList();
                CategoryQuestionSelectedText = StringResources.PICKER_QUESTION_DISPLAYPROPERTY;
                // Selecting index 0, the "All" entry, goes through the setter and so shows the
                // full FaqList.
                SelectedCategoryQuestion = CategoryQuestionsList[0];
                IsEnabledCategory = true;
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Stores the id, loads its subcategories, prepends "All", rebuilds _subCategoryIDs and
        /// _filterFaqsList, then selects "All" so OnSubCategoryQuestionSelected reapplies any
        /// search. An id of 0 raises an alert instead of sending a request.
        /// </summary>
        private async void GetSubCategoryQuestions(int id)
        {
            CategoryId = id;
            if (CategoryId != 0)
            {
                IsBusy = true;
                // The :d format writes the id as plain decimal digits, e.g. 12 gives
                // /FAQ/FAQSubCategory/12.
                CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync($"/FAQ/FAQSubCategory/{CategoryId:d}", StringResources.ALERT_TITLE_FAQ);
                if (response != null)
                {
                    SubCategoryQuestionsList = JsonConvert.DeserializeObject<List<SubCategoryQuestions>>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                    AddDefaultSubCategory();
                    _subCategoryIDs = SubCategoryQuestionsList.Select(x => x.FaqId).ToList();
                    _filterFaqsList = new ObservableCollection<FaqModel>(FaqList.Where(r => _subCategoryIDs.Any(x => x == r.FaqId)));
                    Faqs = _filterFaqsList;
                    SubCategoryQuestionSelectedText = StringResources.PICKER_QUESTION_DISPLAYPROPERTY;
                    SelectedSubCategoryQuestion = SubCategoryQuestionsList[0];
                    IsBusy = false;
                    CheckSearchResult();
                }
                else
                {
                    IsBusy = false;
                }
            }
            else
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_SELECT_CATEGORY));
            }
        }
        /// <summary>
        /// Faqs and FaqList end up as the same deserialized instance, so the full list shows until
        /// a category or search narrows it.
        /// </summary>
        public async Task GetFaqs()
        {
            IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/FAQ/FAQList", StringResources.ALERT_TITLE_FAQ);
            if (response != null)
            {
                Faqs = JsonConvert.DeserializeObject<ObservableCollection<FaqModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                FaqList = Faqs;

                IsBusy = false;
                CheckSearchResult();
            }
            else
            {
                IsBusy = false;
            }
        }
        void OnRowTapped(object obj)
        {
        }
        /// <summary>
        /// Search is a case-insensitive substring match of the trimmed text against Answer and
        /// Question; both must be non-null, because ToLowerInvariant is called on each.
        /// </summary>
        public void OnFaqSearch()
        {
            if (!string.IsNullOrEmpty(SearchText?.Trim()))
            {
                // With no category or "All", all of FaqList is searched; with a real category its
                // filter is searched, and an empty filter falls back to FaqList.
                if (SelectedCategoryQuestion == null || ((CategoryQuestions)SelectedCategoryQuestion).FaqId == 0)
                {
                    // Example: SearchText " Pay " becomes "pay" and matches a question "Payment
                    // Due" or an answer containing "repay".
                    Faqs = new ObservableCollection<FaqModel>(FaqList.Where(x => x.Answer.ToLowerInvariant().Contains(SearchText.Trim().ToLowerInvariant()) || x.Question.ToLowerInvariant().Contains(SearchText.Trim().ToLowerInvariant())));
                }
                else if (_filterFaqsList.Count > 0)
                {
                    Faqs = new ObservableCollection<FaqModel>(_filterFaqsList.Where(x => x.Answer.ToLowerInvariant().Contains(SearchText.Trim().ToLowerInvariant()) || x.Question.ToLowerInvariant().Contains(SearchText.Trim().ToLowerInvariant())));
                }
                else
                {
                    Faqs = new ObservableCollection<FaqModel>(FaqList.Where(x => x.Answer.ToLowerInvariant().Contains(SearchText.Trim().ToLowerInvariant()) || x.Question.ToLowerInvariant().Contains(SearchText.Trim().ToLowerInvariant())));
                }
            }
            else
            {
                // Blank or whitespace-only text restores the unsearched list for the current
                // category, using FaqList when the category filter is empty.
                var value = (CategoryQuestions)this.SelectedCategoryQuestion;
                if (value == null)
                {
                    Faqs = FaqList;
                }
                else if (value.FaqId == 0)
                {
                    Faqs = FaqList;
                }
                else
                {
                    Faqs = _filterFaqsList.Count > 0 ? _filterFaqsList : FaqList;
                }
            }
            CheckSearchResult();
        }
        private void AddDefaultCategory()
        {
            CategoryQuestions question = new CategoryQuestions
            {
                FaqId = 0,
                Description = "All"
            };
            CategoryQuestionsList.Insert(0, question);
        }
        private void AddDefaultSubCategory()
        {
            SubCategoryQuestions question = new SubCategoryQuestions
            {
                FaqId = 0,
                Description = "All"
            };
            // Assigning a new list through the setter announces the change; id 0 marks "All" in
            // both pickers.
            SubCategoryQuestionsList = new[] { question }.Concat(SubCategoryQuestionsList).ToList();
        }
        private void CheckSearchResult()
        {
            // Example: a null or empty Faqs sets NoResultFound to true and the separator to
            // "White"; any item restores "#696969".
            NoResultFound = Faqs == null || Faqs.Count == 0;
            SeparatorColor = NoResultFound ? "White" : "#696969";
        }
    }
}
