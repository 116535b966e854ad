/*
 * Renders the app's pages with bUnit and uses them as a person would, typing into inputs by
 * position, clicking buttons by their text, and checking the markup, the current URL and the app's
 * services. Several tests sign in a second Device with the same account. Anything that travels
 * through the server's hub, such as a pushed config or a session that has been ended, is awaited
 * with TestEnvironment.Until or WaitForAssertion instead of being asserted at once.
 */
using System.Text.RegularExpressions;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using NopeMode.Components.BottomNavMenu;
using NopeMode.Components.Layout;
using NopeMode.Components.Pages;
using NopeMode.Common.Hosted.Base;
using NopeMode.Services;
using NopeMode.Shared;

namespace NopeMode.Tests;

/// <summary>Each screen's job, rendered with the app's own services against the stand-in server.</summary>
public class ScreenTests : AppTest
{
    private static readonly MouseEventArgs Click = new();

    /// <summary>
    /// Fills inputs in document order from the first one, and inputs past the given values keep
    /// their text. FindAll runs again on each pass, so every value goes into the markup as it is
    /// after the previous change.
    /// </summary>
    private static void Type<T>(IRenderedComponent<T> cut, params string[] values) where T : IComponent
    {
        for (var i = 0; i < values.Length; i++)
            cut.FindAll("input")[i].Type(values[i]);
    }

    [Fact]
    public async Task Register_MismatchedPasswords_TakenEmail_AndSuccessGoesToSignIn()
    {
        await TestEnvironment.StartServer();
        var cut = Context.Render<Register>();
        Assert.All(cut.FindAll("input"), i => Assert.Equal("", i.GetAttribute("value")));
        // The GUID makes the email unique across runs and tests, and the two passwords differ on
        // purpose.
        Type(cut, $"{Guid.NewGuid()}@test", "pw", "other", "code");

        await cut.Button("Create account").ClickAsync(Click);
        Assert.Contains("Passwords do not match.", cut.Markup);

        // Keeps the email already in the first input and corrects the confirmation; the fourth
        // input still holds the admin code typed earlier.
        Type(cut, cut.FindAll("input")[0].GetAttribute("value")!, "pw", "pw");
        await cut.Button("Create account").ClickAsync(Click);
        Assert.EndsWith("/login", Url);

        // The form keeps its values after navigating, so a second submit registers the same email
        // again and the server answers with a conflict.
        await cut.Button("Create account").ClickAsync(Click);
        Assert.Contains("Registration failed.", cut.Markup);
    }

    [Fact]
    public async Task SignIn_BadPassword_DevicePrompt_NoKeepsTheForm_YesSignsIn()
    {
        var email = await Device.NewAccount();
        // A second device already signed in as phone makes the later sign-in from phone collide.
        var other = await Device.SignedIn(email, "phone");
        var cut = Context.Render<Login>();
        // The device-name input starts with DeviceInfo.Name, here the machine name, and the email
        // and password start empty.
        Assert.Equal(Microsoft.Maui.Devices.DeviceInfo.Name, cut.FindAll("input")[2].GetAttribute("value"));
        Assert.All(cut.FindAll("input").Take(2), i => Assert.Equal("", i.GetAttribute("value")));

        // Overwrites the device name as well, so it matches the other device's name.
        Type(cut, email, "wrong", "phone");
        await cut.Button("Sign in").ClickAsync(Click);
        Assert.Contains("Invalid credentials or server error.", cut.Markup);

        // Only the email and password change; the device name stays phone.
        Type(cut, email, "pw");
        await cut.Button("Sign in").ClickAsync(Click);
        Assert.Contains("Device already exists", cut.Markup);
        // Answering No starts no session, so this app stays signed out.
        await cut.Button("No").ClickAsync(Click);
        Assert.DoesNotContain("Device already exists", cut.Markup);
        Assert.False(Get<AuthService>().IsAuthenticated);

        await cut.Button("Sign in").ClickAsync(Click);
        // Answering Yes signs in anyway. The server ends the existing phone session, which the
        // wait below observes on the other device.
        await cut.Button("Yes").ClickAsync(Click);
        Assert.EndsWith("/home", Url);
        Assert.Equal(email, Get<AuthService>().State.Email);
        // The other device learns of this through its hub connection, so the check has to wait.
        await TestEnvironment.Until(() => !other.Auth.IsAuthenticated);
    }

    [Fact]
    public async Task DevLogin_CreatesAnAccountAndSignsIn()
    {
        await TestEnvironment.StartServer();
        var cut = Context.Render<Login>();

        await cut.Button("Dev login").ClickAsync(Click);

        Assert.EndsWith("/home", Url);
        Assert.StartsWith("dev", Get<AuthService>().State.Email);
    }

    [Fact]
    public async Task Info_ShowsDebugCardAndServices_UpdateFollowsTheServer_TriggerLockLocks()
    {
        await TestEnvironment.StartServer();
        // A three-byte package file makes the server offer an update; the Update button appears
        // once the page has fetched the manifest.
        await File.WriteAllBytesAsync(TestEnvironment.UpdatePackage, [1, 2, 3]);
        // Waits for every registered HostedService to run, so that the debug card can show all
        // three of them running.
        await TestEnvironment.Until(() => Get<IEnumerable<HostedService>>().All(s => s.IsRunning));

        var cut = Context.Render<Home>();
        cut.WaitForAssertion(() => Assert.Contains("Update", cut.FindAll("button").Select(b => b.TextContent)));
        Assert.Contains($"Server URL: {Get<AppConfigService>().BaseUrl}", cut.Markup);
        Assert.Contains($"Local build date: {BuildInfo.BuildDateUtc} UTC", cut.Markup);
        Assert.Contains("Is device owner: False", cut.Markup);
        // One match per AddRootHostedService call in MauiProgram.
        Assert.Equal(3, Regex.Matches(cut.Markup, "Running: True").Count);

        // With the file gone the manifest request gets 404, so Reload takes the Update button
        // away.
        File.Delete(TestEnvironment.UpdatePackage);
        await cut.Button("Reload").ClickAsync(Click);
        Assert.DoesNotContain("Update", cut.FindAll("button").Select(b => b.TextContent));

        // AdminReceiver.LockNow writes to the console, and TestEnvironment.Console captures that
        // output while the click runs.
        var output = await TestEnvironment.Console(() => cut.Button("Trigger lock").ClickAsync(Click));
        Assert.Contains("Device locked", output);
    }

    [Fact]
    public async Task EditMode_Messages_HeaderNavAndCountdown_SaveAndExitReachesOtherDevices()
    {
        // Sets the URL to /settings so that the bottom bar later marks Settings as active.
        Context.Services.GetRequiredService<NavigationManager>().NavigateTo("/settings");
        var settings = Context.Render<Settings>();
        // Nothing is signed in yet, so entering edit mode fails as offline.
        Type(settings, "code");
        await settings.Button("Enter edit mode").ClickAsync(Click);
        Assert.Contains("Device is offline.", settings.Markup);

        var email = await SignIn();
        var other = await Device.SignedIn(email, "tablet");
        Type(settings, "0000");
        await settings.Button("Enter edit mode").ClickAsync(Click);
        Assert.Contains("Invalid admin code.", settings.Markup);

        // The other device takes the edit lock first, so this device is refused while that lock
        // lasts.
        await other.Config.TryStartEditing("code");
        Type(settings, "code");
        await settings.Button("Enter edit mode").ClickAsync(Click);
        Assert.Contains("Another user is already editing the configuration.", settings.Markup);

        // The other device gives up the lock and discards its draft, so the same admin code now
        // succeeds here.
        await other.Config.StopEditing(discard: true);
        await settings.Button("Enter edit mode").ClickAsync(Click);
        settings.WaitForAssertion(() => Assert.Contains("Exit admin mode", settings.Markup));

        var header = Context.Render<AppStateBar>();
        Assert.Contains("Connected", header.Markup);
        Assert.Contains("Editing until", header.Markup);
        var bar = Context.Render<BottomNavBar>();
        // The countdown starts from the server's five-minute lock, so it reads 05:00 or 04:xx
        // depending on how much time has passed.
        Assert.Matches(@"Admin mode active[\s\S]*0[45]:\d\d remaining", bar.Markup);
        Assert.Contains("active", bar.FindAll(".bottom-nav-button").Single(b => b.TextContent.Contains("Settings")).ClassName);

        Get<UserConfigService>().Draft.Schedules.Add(new Schedule { Name = "Saved" });
        await bar.Button("Save & exit").ClickAsync(Click);
        // Saving sends the draft to the server, which stores it and pushes it to every connection
        // of the user, including the other device's.
        await TestEnvironment.Until(() => other.Config.ActiveConfig.Schedules.Any(s => s.Name == "Saved"));
        // Once edit mode ends, the header goes back to view-only.
        header.WaitForAssertion(() => Assert.Contains("View-only", header.Markup));

        // The Info tab leads to /home.
        bar.FindAll(".bottom-nav-button").Single(b => b.TextContent.Contains("Info")).Click();
        Assert.EndsWith("/home", Url);
    }

    [Fact]
    public async Task Settings_ShowsTheEmail_LogOutSignsOut()
    {
        var email = await SignIn();
        var cut = Context.Render<Settings>();
        Assert.Contains(email, cut.Markup);

        await cut.Button("Log out").ClickAsync(Click);

        // Sign-out completes only after the call to the server, so the check waits for it.
        await TestEnvironment.Until(() => !Get<AuthService>().IsAuthenticated);
    }

    [Fact]
    public async Task Schedules_ListFromConfig_DisabledOutsideEditMode_DeleteAfterConfirmation()
    {
        var email = await SignIn();
        var cut = Context.Render<Schedules>();
        cut.WaitForAssertion(() => Assert.Contains("No schedules yet", cut.Markup));

        var other = await Device.SignedIn(email, "tablet");
        // The schedule is added from the other device, so it reaches this page only through the
        // server's push.
        await other.Config.TryStartEditing("code");
        var night = new Schedule
        {
            Name = "Night", Level = BlockLevel.Lockdown, Days = Day.Monday | Day.Wednesday, AllDay = false,
            Start = new TimeOnly(22, 0), End = new TimeOnly(6, 0), AppliesTo = ScheduleApplication.Android
        };
        other.Config.Draft.Schedules.Add(night);
        await other.Config.StopEditing();
        cut.WaitForAssertion(() => Assert.Contains("Night", cut.Markup));
        // Start and End appear in the culture's short time format, and the days appear as
        // abbreviations joined by commas.
        foreach (var text in new[] { "Lockdown", "Mon, Wed", $"{night.Start:t} - {night.End:t}", "Applies to: Android" })
            Assert.Contains(text, cut.Markup);
        // Outside edit mode every button and the floating button are disabled, and each failure
        // names the button's text.
        Assert.All(cut.FindAll(".ui-button, .ui-fab"), b => Assert.True(b.HasAttribute("disabled"), b.TextContent));

        await Get<UserConfigService>().TryStartEditing("code");
        cut.WaitForAssertion(() => Assert.False(cut.Button("✎").HasAttribute("disabled")));
        await cut.Button("✎").ClickAsync(Click);
        // The edit button opens that schedule's detail page by its Id.
        Assert.EndsWith($"/schedules/detail/{night.Id}", Url);

        // Deleting asks for confirmation before the schedule leaves the draft.
        await cut.Button("🗑").ClickAsync(Click);
        Assert.Contains("Delete 'Night'?", cut.Markup);
        await cut.Button("Delete").ClickAsync(Click);
        Assert.Contains("No schedules yet", cut.Markup);
        Assert.Empty(Get<UserConfigService>().Draft.Schedules);
    }

    [Fact]
    public async Task ScheduleEdit_BlankNameStays_PastMidnightNote_LevelDescription_SaveAndCancel()
    {
        await SignIn();
        await Get<UserConfigService>().TryStartEditing("code");
        var cut = Context.Render<ScheduleEdit>();
        Assert.Contains("Create schedule", cut.Markup);

        // A blank name stops the save, so the URL does not move to /schedules.
        cut.Find("input[type=text]").Change("");
        await cut.Button("Save").ClickAsync(Click);
        Assert.DoesNotContain("/schedules", Url);

        cut.Find("input[type=text]").Change("Night");
        cut.FindAll("label.ui-checkbox").Single(l => l.TextContent.Contains("All day")).QuerySelector("input")!.Change(false);
        cut.FindAll("input[type=time]")[0].Change("22:00");
        cut.FindAll("input[type=time]")[1].Change("06:30");
        // 22:00 to 06:30 has Start after End, which the page reports as running past midnight.
        Assert.Contains("Schedule will run past midnight.", cut.Markup);
        await cut.Button("Lockdown").ClickAsync(Click);
        Assert.Contains("Device will be locked until schedule ends.", cut.Markup);

        await cut.Button("Save").ClickAsync(Click);
        Assert.EndsWith("/schedules", Url);
        var saved = Assert.Single(Get<UserConfigService>().Draft.Schedules);
        Assert.Equal(("Night", false, new TimeOnly(22, 0), new TimeOnly(6, 30), BlockLevel.Lockdown),
            (saved.Name, saved.AllDay, saved.Start, saved.End, saved.Level));

        // Opening the saved schedule by Id and saving it again updates it in place instead of
        // adding a second schedule.
        var reopened = Context.Render<ScheduleEdit>(p => p.Add(x => x.Id, saved.Id));
        Assert.Equal("Night", reopened.Find("input[type=text]").GetAttribute("value"));
        await reopened.Button("Save").ClickAsync(Click);
        Assert.Single(Get<UserConfigService>().Draft.Schedules);

        // This form has no Id, and Cancel throws its change away, so the draft still holds only
        // Night.
        var edit = Context.Render<ScheduleEdit>();
        edit.Find("input[type=text]").Change("Changed");
        await edit.Button("Cancel").ClickAsync(Click);
        Assert.Equal("Night", Get<UserConfigService>().Draft.Schedules.Single().Name);
    }

    [Fact]
    public void BlockOverlay_ShowsTheBlock()
    {
        // The overlay renders its text with no sign-in and no server.
        Assert.Contains("Blocked until", Context.Render<BlockOverlay>().Markup);
    }
}
