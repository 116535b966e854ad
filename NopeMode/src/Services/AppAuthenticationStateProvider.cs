using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace NopeMode.Services;

/// <summary>
/// Signed in while AuthService holds a session, as the stored email with the user id; a sign-in or
/// a sign-out is passed on at once.
/// </summary>
public class AppAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly AuthService _authService;

    public AppAuthenticationStateProvider(AuthService authService)
    {
        _authService = authService;
        _authService.OnAuthStateChanged += () => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var identity = _authService.IsAuthenticated
            ? new ClaimsIdentity(
            [
                new Claim(ClaimTypes.Name, _authService.State.Email ?? string.Empty),
                new Claim(ClaimTypes.NameIdentifier, _authService.GetUserId() ?? string.Empty)
            ], nameof(AuthService))
            : new ClaimsIdentity();
        return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(identity)));
    }
}
