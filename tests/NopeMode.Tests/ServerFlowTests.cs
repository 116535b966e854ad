/*
 * Exercises the app's client services against a server that TestEnvironment starts, with each
 * Device built from its own service instances as one install of the app. The tests cover
 * registering and signing in, replacing a signed-in device, the admin-code edit lock, configs
 * reaching other devices over the hub, keeping the cached config when a refresh fails, and logout.
 * Each test registers a new account with a random email through Device.NewAccount, but every
 * Device reads one shared app-data folder. Changes that arrive asynchronously are polled through
 * TestEnvironment.Until.
 */
using NopeMode.Shared;
using NopeMode.Shared.Services;

namespace NopeMode.Tests;

/// <summary>The app's services against the stand-in server.</summary>
public class ServerFlowTests
{
    [Fact]
    public async Task Register_SignIn_DevicePrompt_AndReplacingTheDeviceKicksItOut()
    {
        var email = await Device.NewAccount();
        var auth = new Device().Auth;
        // Registering an email that already exists fails, whatever password and admin code are
        // given.
        Assert.False(await auth.RegisterAsync(email, "other", "other"));
        // A wrong password gives neither a device choice nor a session.
        Assert.Equal((false, null), await auth.TryLoginOrGetSelectionAsync(email, "wrong", "phone", false));

        var first = await Device.SignedIn(email, "phone");
        Assert.Equal(email, first.Auth.State.Email);
        Assert.NotNull(first.Auth.GetDeviceId());

        var second = new Device();
        // The same device name is already signed in, so without the replace flag the call only
        // asks for a choice and returns no session.
        var (needsChoice, response) = await second.Auth.TryLoginOrGetSelectionAsync(email, "pw", "phone", false);
        Assert.True(needsChoice);
        Assert.Null(response);

        (needsChoice, response) = await second.Auth.TryLoginOrGetSelectionAsync(email, "pw", "phone", true);
        Assert.NotNull(response);
        Assert.True(second.Auth.IsAuthenticated);
        // The first device is signed out asynchronously, so this waits for it instead of checking
        // at once.
        await TestEnvironment.Until(() => !first.Auth.IsAuthenticated);
    }

    [Fact]
    public async Task EditLock_SaveReachesOtherDevices_DiscardKeepsConfig()
    {
        var email = await Device.NewAccount("1234");
        var phone = await Device.SignedIn(email, "phone");
        var tablet = await Device.SignedIn(email, "tablet");

        // A wrong admin code is refused and leaves the config out of edit mode.
        Assert.Equal(EditModeEnterResult.InvalidAdminCode, await phone.Config.TryStartEditing("0000"));
        Assert.False(phone.Config.IsEditing);
        Assert.Equal(EditModeEnterResult.Success, await phone.Config.TryStartEditing("1234"));
        Assert.True(phone.Config.IsEditing);
        // Only one device can hold the edit lock, and the phone still holds it.
        Assert.Equal(EditModeEnterResult.LockHeldByAnotherDevice, await tablet.Config.TryStartEditing("1234"));

        // A window from 22:00 to 6:30 crosses midnight, and Days combines two flags, so both must
        // survive the round trip.
        var schedule = new Schedule
        {
            Name = "Night", Level = BlockLevel.Lockdown, Days = Day.Monday | Day.Friday, AllDay = false,
            Start = new TimeOnly(22, 0), End = new TimeOnly(6, 30), AppliesTo = ScheduleApplication.Android
        };
        phone.Config.Draft.Schedules.Add(schedule);
        // Saving also releases the lock; the tablet gets the new config pushed over the hub.
        Assert.True(await phone.Config.StopEditing());
        await TestEnvironment.Until(() => tablet.Config.ActiveConfig.Schedules.Count == 1);
        var received = tablet.Config.ActiveConfig.Schedules[0];
        // Comparing one tuple checks every field of the received schedule in a single assertion.
        Assert.Equal((schedule.Id, "Night", BlockLevel.Lockdown, Day.Monday | Day.Friday, false, schedule.Start, schedule.End, ScheduleApplication.Android),
            (received.Id, received.Name, received.Level, received.Days, received.AllDay, received.Start, received.End, received.AppliesTo));

        // A device that signs in later fetches the saved config when it connects.
        var laptop = await Device.SignedIn(email, "laptop");
        await TestEnvironment.Until(() => laptop.Config.ActiveConfig.Schedules.Count == 1);

        // The tablet edits the saved schedule and discards: the server keeps what was saved.
        Assert.Equal(EditModeEnterResult.Success, await tablet.Config.TryStartEditing("1234"));
        tablet.Config.Draft.Schedules[0].Name = "Changed";
        Assert.True(await tablet.Config.StopEditing(discard: true));
        // The phone fetches from the server, which shows that the discarded rename was never sent.
        await phone.Config.Refresh();
        Assert.Equal([(schedule.Id, "Night")], phone.Config.ActiveConfig.Schedules.Select(s => (s.Id, s.Name)));

        // A device that cannot reach the server keeps its cached config.
        var offline = new Device();
        // This device never signed in, so Refresh returns false and ActiveConfig stays as it was
        // loaded from the shared cache.
        Assert.False(await offline.Config.Refresh());
        Assert.Equal(schedule.Id, Assert.Single(offline.Config.ActiveConfig.Schedules).Id);
        Assert.Single(new Device().Config.ActiveConfig.Schedules);
    }

    [Fact]
    public async Task Logout_KicksTheSessionOut()
    {
        var device = await Device.SignedIn(await Device.NewAccount(), "phone");

        // The session ends asynchronously after the request, hence the polling below.
        await device.Auth.RequestLogout();

        await TestEnvironment.Until(() => !device.Auth.IsAuthenticated);
    }
}
