/*
 * Checks the gates that the Login page applies before anyone signs in. A minimum version forces an
 * update from the store, the disabled-application setting closes the app, and maintenance turns
 * each Login link into an alert. Each test changes the store first and then starts the app, so the
 * first screen already shows the gate.
 */
using CaldazaPhone;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>What the Login page checks when it appears: the app's version, the "application disabled" setting and maintenance.</summary>
public class LoginGateTests : PhoneTest
{
    [Fact]
    public async Task AVersionBelowTheMinimumMustBeUpdatedFromTheStore()
    {
        // Both versions are set to 9.0.0 to put the app below the minimum; the pop-up can't be
        // cancelled, so back throws.
        this.Store.MinimumAppVersion = this.Store.StableAppVersion = "9.0.0";
        var screen = await this.Start();
        Assert.Contains("-- NonCancelable: Version Update --", screen);
        Assert.Contains("Please update to version 9.0.0.", screen);
        Assert.Throws<PhoneException>(() => this.Run("back"));
        screen = this.Run("answer \"Goto Store\"");
        // The store link comes from the app's android_store_url setting.
        Assert.Contains($"* opened {ApplicationConfig.GetConfigurationValue("android_store_url")}", screen);
    }

    [Fact]
    public async Task TheApplicationDisabledPopUpClosesTheApp()
    {
        this.Store.MobileApplicationSettings.Single(s => s.Key == "IS_APPLICATION_DISABLED").Value = "true";
        var screen = await this.Start();
        Assert.Contains("App unavailable", screen);
        Assert.Contains("The CALDAZA app is temporarily unavailable.", screen);
        screen = this.Run("tap \"OK\"");
        Assert.True(this.Phone.Closed);
        Assert.Contains("the app closed", screen);
    }

    [Fact]
    public async Task MaintenanceShowsTheBannerAndRefusesTheLinks()
    {
        // Both maintenance flags are switched on.
        this.Store.Maintenance.IsActive = this.Store.Maintenance.IsPDBActive = true;
        var screen = await this.Start();
        Assert.Contains("Maintenance alert", screen);
        // Every link, Login included, must leave the page on Login and show the maintenance alert
        // with the store's message.
        foreach (var link in new[] { "Read more..", "Forgot password?", "Register", "Login" })
        {
            screen = this.Run($"tap \"{link}\"");
            Assert.StartsWith("== Login ==", screen);
            Assert.Contains($"-- alert: {Text("ALERT_APP_MAINTENANCE")} --", screen);
            Assert.Contains(this.Store.Maintenance.MaintenanceMessage, screen);
            // The alert is answered before the next link is tapped.
            this.Run("answer \"OK\"");
        }
    }
}
