/*
 * Checks the services that MauiProgram.CreateMauiApp joins, through AppTest, which deletes
 * auth.json first so that every test starts signed out. The tests cover the order of the hosted
 * services and the fact that the service host starts them, an authentication state that follows
 * AuthService through sign-in and logout, and the redirect of signed-out visitors from authorized
 * pages to the login page.
 */
using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using NopeMode.Common.Hosted.Base;
using NopeMode.Components;
using NopeMode.Services;

namespace NopeMode.Tests;

public class StartTests : AppTest
{
    [Fact]
    public async Task CreateMauiApp_JoinsTheServices_AndServiceHostRunsTheRootServices()
    {
        var hosted = Get<IEnumerable<HostedService>>().ToList();
        // The order matters, and Get returns the same instances that the enumerable yields.
        Assert.Equal<object>([Get<HubConnectionService>(), Get<UserConfigService>(), Get<ScheduleCheckService>()], hosted);
        Assert.Equal<object>(hosted, Get<IEnumerable<IRootHostedService>>());
        Assert.IsType<AppAuthenticationStateProvider>(Get<AuthenticationStateProvider>());

        // The host starts them in the background, so this waits until all of them run.
        await TestEnvironment.Until(() => hosted.All(s => s.IsRunning));
    }

    [Fact]
    public async Task AuthenticationState_FollowsAuthService()
    {
        var provider = Get<AuthenticationStateProvider>();
        var changes = new List<ClaimsPrincipal>();
        // Records the user of every change, in the order the changes are raised.
        provider.AuthenticationStateChanged += async task => changes.Add((await task).User);
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);

        var email = await SignIn();
        var user = (await provider.GetAuthenticationStateAsync()).User;
        Assert.Equal(email, user.Identity!.Name);
        Assert.Equal(Get<AuthService>().GetUserId(), user.FindFirst(ClaimTypes.NameIdentifier)!.Value);

        await Get<AuthService>().LoggedOutAsync();
        // Exactly two notifications are expected: one for the sign-in and one for the logout.
        Assert.Equal([true, false], changes.Select(c => c.Identity!.IsAuthenticated));
    }

    [Theory]
    [InlineData("/")]
    [InlineData("/settings")]
    public void SignedOut_AuthorizedPagesRedirectToLogin(string page)
    {
        Context.Services.GetRequiredService<NavigationManager>().NavigateTo(page);

        var cut = Context.Render<Routes>();

        // The redirect happens after the first render, so the assertion is retried until it holds.
        cut.WaitForAssertion(() => Assert.EndsWith("/login", Url));
        cut.WaitForAssertion(() => Assert.Contains("Device name", cut.Markup));
    }
}
