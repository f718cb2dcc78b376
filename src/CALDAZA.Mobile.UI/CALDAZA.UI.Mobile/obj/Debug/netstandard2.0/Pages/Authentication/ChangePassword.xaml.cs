/*
 * Loads the change-password page's markup at runtime and binds each named element to a field,
 * giving code elsewhere the email, temporary password, new password and confirmation entries, the
 * validators attached to two of them, and the layout and activity grids. The assembly attribute
 * ties the embedded markup resource to this page type, which lets the load call find it.
 */
[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("CALDAZA.UI.Mobile.Pages.Authentication.ChangePassword.xaml", "Pages/Authentication/ChangePassword.xaml", typeof(global::CALDAZA.UI.Mobile.Pages.Authentication.ChangePassword))]

namespace CALDAZA.UI.Mobile.Pages.Authentication {
    
    
    /// <summary>
    /// ChangePassword
    /// </summary>
    public partial class ChangePassword : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void __InitComponentRuntime() {
            // This must run first, because it builds the element tree and name scope that every
            // lookup below searches.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ChangePassword));
            // Each string must match an element's x:Name in the markup exactly.
            this.EmailControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "EmailControl");
            // Behaviors named in the markup resolve through the same name scope as the controls.
            this.EmailValidator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CALDAZA.UI.Mobile.Behaviors.EmailValidatorBehavior>(this, "EmailValidator");
            this.TemporaryPasswordControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "TemporaryPasswordControl");
            this.PasswordControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "PasswordControl");
            this.PasswordValidator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CALDAZA.UI.Mobile.Behaviors.PasswordStrengthValidatorBehavior>(this, "PasswordValidator");
            this.ConfirmPasswordControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "ConfirmPasswordControl");
            this.Container = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Container");
            this.ActivityContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ActivityContainer");
            this.Activity = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "Activity");
        }
    }
}
