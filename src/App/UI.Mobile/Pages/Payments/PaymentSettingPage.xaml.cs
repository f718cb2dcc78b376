/*
 * Builds each row of a payment-settings list in code: the nickname, tappable expired and
 * expires-soon card icons, a default-card icon, a right arrow and a thin separator line. The
 * page's binding context is read as the page view model. Each row's controls bind to per-item
 * properties by name. The icon taps are wired to the page view model's card-tap command, through
 * the list view that the page's XAML defines.
 */
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.ViewModels;
using Xamarin.Essentials;
using JWT;
using CALDAZA.UI.Mobile.Helpers;
using CALDAZA.UI.Mobile.Interfaces;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Pages.Common;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    public partial class PaymentSettingPage
    {
        bool showingDisplayAlert = false;
        PaymentSettingsViewModel _viewmodel
        {
            // The 'as' cast yields null whenever the binding context is not a
            // PaymentSettingsViewModel, so callers must handle a null view model.
            get { return this.BindingContext as PaymentSettingsViewModel; }
        }  

        public PaymentSettingPage()
        {
            // Loads the XAML part of the page. LoadDataTemplate looks up "lstPaymentSetting" by
            // name, so it only finds the list view after this has run.
            InitializeComponent();            
        }

        /// <summary>
        /// The return type is object so the method can serve as a Func&lt;object&gt; row factory.
        /// Each call builds a fresh grid wrapped in a ViewCell.
        /// </summary>
        public object LoadDataTemplate()
        {
            // The star row takes all the height left over after the 1-unit separator row. The
            // column stars 0.60/0.15/0.15/0.1 split the width 60/15/15/10 percent. The BoxView
            // tuple (0,4,1,2) spans columns 0 to 3 in row 1, so the separator runs under the whole
            // row.
            View parsedTemplate = new Grid()
            { RowSpacing = 3, ColumnSpacing = 0,BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition {Height=new GridLength(50, GridUnitType.Star) },
                    new RowDefinition {Height=new GridLength(1) }
                },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(.60, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) }                        
                    },
                Children =
                 {
                    {new Label() { Style = (Style)Application.Current.Resources["PLabelB"],  VerticalOptions = LayoutOptions.CenterAndExpand,HorizontalOptions=LayoutOptions.FillAndExpand,LineBreakMode=LineBreakMode.WordWrap,HorizontalTextAlignment=TextAlignment.Start }.Bind(Label.TextProperty, nameof(PaymentSettingViewModel.NickName)),0,0},
                   
                        {new StackLayout(){Margin=new Thickness(0, 10, 0, 10),HeightRequest=25,Children=
                          {
                            new Image(){HorizontalOptions=LayoutOptions.EndAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand,WidthRequest=25 }.Bind(Image.SourceProperty, nameof(PaymentSettingViewModel.IsExpired),converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["booltoExpiredImageConverter"]).AddGestureRecognizer<TapGestureRecognizer>(null,nameof(ViewModels.PaymentSettingsViewModel.CreditCardTapCommand),this.FindByName<ListView>("lstPaymentSetting"),"CCExpired"),
                            new Image(){HorizontalOptions=LayoutOptions.EndAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand,WidthRequest=25 }.Bind(Image.SourceProperty, nameof(PaymentSettingViewModel.IsExpireSoon),converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["booltoExpireSoonImageConverter"]).AddGestureRecognizer<TapGestureRecognizer>(null,nameof(ViewModels.PaymentSettingsViewModel.CreditCardTapCommand),this.FindByName<ListView>("lstPaymentSetting"),"CCExpiresSoon")
                          }},1,0},
                          
                        {new StackLayout(){Margin=new Thickness(0, 10, 0, 10),HeightRequest=25,Children=
                          {
                            new Image(){HorizontalOptions=LayoutOptions.EndAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand,WidthRequest=25 }.Bind(Image.SourceProperty, nameof(PaymentSettingViewModel.IsDefault),converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["booltoDefaultImageConverter"])
                          }},2,0},
                        {new StackLayout(){VerticalOptions = LayoutOptions.CenterAndExpand,HorizontalOptions=LayoutOptions.EndAndExpand,Margin=new Thickness(0, 0, 15, 0),Children=
                          {new Image(){WidthRequest=20,HeightRequest=20,Style=(Xamarin.Forms.Style)Application.Current.Resources["Image_Right_Arrow"]}
                          }},3,0},
                        { new BoxView() { Color=Color.FromRgb(211,211,211),HeightRequest=1 ,Margin=new Thickness(0, 0, 15, 0)},0,4,1,2},
                         
                }
            };

            // The grid is wrapped in a ViewCell because a list view row template has to produce a
            // cell rather than a bare view.
            ViewCell viewcell = new ViewCell();
            viewcell.View = parsedTemplate;            
            return viewcell;
        }
    }
}
