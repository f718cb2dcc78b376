/*
 * Builds a compiled XAML page whose bindings resolve against PageViewModel, which is assigned as
 * binding context before the markup loads.
 */
using CALDAZA.Infrastructure;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupComplete : ContentPage, IDisposable
    {
        public SignupComplete()
        {
            BindingContext = PageViewModel;
            InitializeComponent();            
        }
    }
}
