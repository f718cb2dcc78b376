/*
 * Holds app-wide values: one writable static access token, fixed home-screen sizing numbers, and a
 * set of label strings.
 */
namespace CALDAZA.UI.Mobile
{
    public static class Constants
    {
        /// <summary>
        /// Unlike the constants, this is a writable static field with no initializer, so it is null
        /// until some code assigns it, and every reader shares the one value.
        /// </summary>
        public static string AccessToken;


        //View values for Home Screen Widgets for Landscape and Portrait Mode
        public const int HomeIconMenuWidthPortraitView = 80;
        public const int HomeIconMenuHeightPortraitView = 70;
        public const int HomeIconMenuWidthLandscapeView = 100;
        public const int HomeIconMenuHeightLandscapeView = 90;

        /// <summary>
        /// Icon sizes climb in four steps, base, Max, XMax and XXMax; portrait runs 48, 96, 124,
        /// 160 while landscape runs 64, 96, 120, 144, and each width equals its height.
        /// </summary>
        public const int HomeIconWidthPortraitView = 48;
        public const int HomeIconHeightPortraitView = 48;

        public const int HomeIconWidthPortraitViewMax = 96;
        public const int HomeIconHeightPortraitViewMax = 96;

        public const int HomeIconWidthPortraitViewXMax = 124;
        public const int HomeIconHeightPortraitViewXMax = 124;

        public const int HomeIconWidthPortraitViewXXMax = 160;
        public const int HomeIconHeightPortraitViewXXMax = 160;

                 

        public const int HomeIconWidthLandscapeView = 64;
        public const int HomeIconHeightLandscapeView = 64;

        public const int HomeIconWidthLandscapeViewMax = 96;
        public const int HomeIconHeightLandscapeViewMax = 96;

        public const int HomeIconWidthLandscapeViewXMax = 120;
        public const int HomeIconHeightLandscapeViewXMax = 120;

        public const int HomeIconWidthLandscapeViewXXMax = 144;
        public const int HomeIconHeightLandscapeViewXXMax = 144;

        /// <summary>
        /// Font sizes for the same four steps match between portrait and landscape: 18, 26, 32 and
        /// 36.
        /// </summary>
        public const int HomeIconFontSizePortraitView = 18;
        public const int HomeIconFontSizeLandscapeView = 18;

        public const int HomeIconFontSizePortraitViewMax = 26;
        public const int HomeIconFontSizeLandscapeViewMax = 26;

        public const int HomeIconFontSizePortraitViewXMax = 32;
        public const int HomeIconFontSizeLandscapeViewXMax = 32;

        public const int HomeIconFontSizePortraitViewXXMax = 36;
        public const int HomeIconFontSizeLandscapeViewXXMax = 36;

        public const int HomeIconMargin = 140;

        /// <summary>
        /// Text values are kept exactly as written, so spacing and case form part of each one.
        /// </summary>
        public const string BadAddress = "Bad Address";
        public const string DemographicReview = "Demographic Review";
        public const string ContactInfoReview = "ContactInfo Review";
        public const string COBRA = "COBRA";
        public const string Medical_Claims_Explanation_Of_Benefits = "Medical Claims - Explanation of Benefits";

    }

}
