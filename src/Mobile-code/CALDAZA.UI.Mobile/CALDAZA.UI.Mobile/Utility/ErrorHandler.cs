/*
 * Turns unsuccessful API responses into reactions the user sees. These include alerts through
 * AlertHandler, non-cancelable version-update dialogs, MessagingCenter notifications sent with the
 * string "Errorhandler" as sender, or a swap of the main page. HandleBadRequest reads a
 * BadRequestError body and routes on its joined error keys, while HandleLoginBadRequest reads a
 * JWToken body and routes on its error field. The other methods post fixed StringResources
 * messages without reading a response. The two async methods are async void, so callers cannot
 * await them, and the reaction happens after the caller has moved on.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Authentication;

namespace CALDAZA.UI.Mobile.Utility
{
    public static class ErrorHandler
    {
        public static async void HandleBadRequest(HttpResponseMessage response, string alertTitle)
        {
            // Exception messages come from the API service
            try
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                // Any failure from here on lands in the catch and shows the generic went-wrong
                // alert. This covers an unreadable body, a body that deserializes to null, or a
                // null Errors list.
                BadRequestError err = JsonConvert.DeserializeObject<BadRequestError>(jsonResponse);
                if (err.Errors.Count > 0)
                {
                    // Append all error messages to display for multiple exceptions
                    string errorMessage = err.Errors.Aggregate("", (current, error) => current + error.err_desc);
                    // Keys are joined with no separator, so a key below matches only when the
                    // joined string equals it exactly. One error keyed "BenefitIdCard" matches,
                    // but two such errors give "BenefitIdCardBenefitIdCard" and fall through to
                    // the plain alert.
                    string errorKey = err.Errors.Aggregate("", (current, error) => current + error.err_key);
                    if (errorKey == "invalid_minimum_version")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The two version dialogs differ only in the fourth argument: empty
                            // here, "Update Later" in the stable-version branch.
                            DependencyService.Get<INonCancelableDialog>().ShowDialog("Version Update", errorMessage,
                                "Goto Store", "");
                        });
                        return;
                    }
                    if (errorKey == "invalid_stable_version")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<INonCancelableDialog>().ShowDialog("Version Update", errorMessage,
                                "Goto Store", "Update Later");
                        });
                        return;
                    }
                    if (errorKey == "BenefitIdCardIneligible")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Subscribers must listen with a string sender type; the next branch
                            // sends "BenefitIdCardNotExist", a name that differs from its key.
                            MessagingCenter.Send<string>("Errorhandler", "BenefitIdCardIneligible");
                        });
                        return;
                    }
                    if (errorKey == "BenefitIdCard")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("Errorhandler", "BenefitIdCardNotExist");
                        });
                        return;
                    }
                    // Unrecognized keys show all err_desc texts, also joined without a separator.
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = errorMessage });
                }
                else
                {
                    // An empty Errors list gives the generic message instead of an empty alert.
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = StringResources.ALERT_WENT_WRONG });
                }
            }
            catch
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = StringResources.ALERT_WENT_WRONG });
            }
        }

        public static async void HandleLoginBadRequest(HttpResponseMessage response, string alertTitle)
        {
            // Exception messages come from the API service
            JWToken jwToken = null;
            try
            {
                // Parse failures are swallowed so they reach the null check below. An empty body
                // also reaches it, since Json.NET deserializes that to null.
                jwToken = JsonConvert.DeserializeObject<JWToken>(await response.Content.ReadAsStringAsync());
            }
            catch
            {
            }
            if (jwToken == null)
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = StringResources.ALERT_WENT_WRONG });
                // Invalid_login is sent only here and in the final else branch; the version and
                // TempPassword branches do not send it.
                MessagingCenter.Send<string>("Errorhandler", "Invalid_login");
                return;
            }
            if (jwToken.error == "invalid_minimum_version")
            {
                DependencyService.Get<INonCancelableDialog>().ShowDialog("Version Update", jwToken.error_description, "Goto Store", "");
            }
            else if (jwToken.error == "TempPassword")
            {
                // For TempPassword, error_description carries the value used as the
                // change-password Code.
                var request = new ChangePasswordRequest
                {
                    Code = jwToken.error_description
                };
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Replacing MainPage discards the current navigation stack instead of pushing
                    // onto it.
                    Application.Current.MainPage = new ChangePassword(request);
                });

            }
            else
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = jwToken.error_description });
                MessagingCenter.Send<string>("Errorhandler", "Invalid_login");
            }
        }

        public static void ShowServerUnavailable(string alertTitle)
        {
            AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = StringResources.ALERT_SERVICE_UNAVAILABLE });
        }

        public static void ShowNoInternet(string alertTitle)
        {
            AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = StringResources.ALERT_NO_INTERNET });
        }

        public static void HandleOtherUnsuccessfulRequest(string alertTitle)
        {
            AlertHandler.Instance.SendMessage(new AlertModel { Title = alertTitle, Message = StringResources.ALERT_WENT_WRONG });
        }
    }
}
