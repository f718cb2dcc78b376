/*
 * Small extension helpers for formatting dates, normalizing strings and file names, and coloring
 * pickers.
 */
using CALDAZA.UI.Mobile.Controls;
using System;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Utility
{
    public static class Extensions
    {
        public static string ToMonthFormatedDateString(this DateTime dateTime)
        {
            return dateTime.ToString("MMM dd, yyyy");
        }
        public static string ToTrimAndLowerCase(this string str)
        {
            // Null and empty input come back unchanged; ToLower uses the current culture.
            return string.IsNullOrEmpty(str) ? str : str.Trim().ToLower();
        }

        public static string PdfFileName(this string fileName)
        {
            // Strips every space and double quote; a null fileName throws NullReferenceException.
            return fileName.Replace(" ", "").Replace("\"", "");
        }

        public static void UpdatePickerColor(this BindablePicker picker)
        {
            // Black text is set only on platforms other than Android and iOS.
            if (Device.RuntimePlatform != Device.Android && Device.RuntimePlatform != Device.iOS)
            { picker.TextColor = Color.Black; }
        }
    }
}
