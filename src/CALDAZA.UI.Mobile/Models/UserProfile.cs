/*
 * Defines EOBAccessTo with three levels in order, None, VIPOnly and All, valued 0 to 2.
 */
using System.ComponentModel.DataAnnotations;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Models;
using Xamarin.Essentials;

namespace CALDAZA.UI.Mobile.Models
{
    public enum EOBAccessTo
    {
        None,
        VIPOnly,
        All
    }
}
