/*
 * Sign-in page where a user enters an email, a password and a device name, which are then passed
 * to AuthService. A non-null response triggers a full reload into /home. If the service asks for a
 * device choice, a confirm panel appears: Yes repeats the same login with logoutOthers set, and No
 * only hides the panel. While a request runs, _busy disables the action buttons and changes the
 * primary label. _error carries either a generic message or an exception's text into an alert.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Devices;
using NopeMode.Components.Ui;
using NopeMode.Services;
using Button = NopeMode.Components.Ui.Button;

namespace NopeMode.Components.Pages;

/// <summary>
/// AllowAnonymous exempts this page from authorization, so it renders without a signed-in user.
/// </summary>
[AllowAnonymous]
[Route("/login")]
public class Login : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthService Auth { get; set; } = default!;

    /// <summary>
    /// Starts as the device name that MAUI reports for the platform; the user can edit it, and it
    /// is sent with every login attempt.
    /// </summary>
    private string _newDeviceName = DeviceInfo.Name;
    private string _email = string.Empty;
    private string _password = string.Empty;
    private bool _busy;
    private string? _error;
    private bool _needsDeviceLogoutConfirm;

    private async Task SubmitAsync()
    {
        // Ignores clicks while a request is running, on top of the Disabled state that _busy puts
        // on the buttons.
        if (_busy) return;
        await OnSubmitAsync(false);
    }

    /// <summary>
    /// Shared by the normal submit, the dev login and the Yes confirmation; logoutOthers is false
    /// only for the normal submit. The result is checked in order: a non-null response wins, then
    /// needsChoice, and otherwise a generic error is shown.
    /// </summary>
    private async Task OnSubmitAsync(bool logoutOthers)
    {
        // Clears any earlier alert and sets _busy before the await, so the render made while the
        // call is pending shows disabled buttons and the Signing in label.
        _error = null;
        _busy = true;

        try
        {
            var (needsChoice, resp) = await Auth.TryLoginOrGetSelectionAsync(_email, _password, _newDeviceName, logoutOthers);

            if (resp is not null)
            {
                // forceLoad reloads the app at /home instead of doing an in-app route change.
                Nav.NavigateTo("/home", forceLoad: true);
                return;
            }

            if (needsChoice)
            {
                // Leaves _error null so only the confirm panel shows; the fields keep their
                // values, so Yes resubmits the same credentials and device name.
                _needsDeviceLogoutConfirm = true;
                return;
            }

            _error = "Invalid credentials or server error.";
        }
        catch (Exception e)
        {
            // The alert shows the raw exception message.
            _error = e.Message;
        }
        finally
        {
            // Runs on every path, including the early returns, so the buttons are enabled again
            // afterwards.
            _busy = false;
        }
    }

    private async Task DevLoginAsync()
    {
        if (_busy) return;

        // A new GUID on each click gives a unique address, so the registration never reuses an
        // earlier dev account.
        var email = $"dev{Guid.NewGuid()}@dev.com";
        var password = "dev";

        // The value returned by RegisterAsync is not used; only the login below decides what the
        // page shows.
        await Auth.RegisterAsync(email, password, "dev");

        _email = email;
        _password = password;
        _newDeviceName = "Dev device";
        
        // Sends logoutOthers as true at once instead of waiting for the confirm panel.
        await OnSubmitAsync(logoutOthers: true);
    }

    private void GoToRegister()
    {
        Nav.NavigateTo("/register");
    }

    private async Task ConfirmDeviceReplace(bool confirm)
    {
        // Hides the panel before any retry; choosing No ends here and shows no error.
        _needsDeviceLogoutConfirm = false;

        if (confirm)
        {
            await OnSubmitAsync(logoutOthers: true);
        }
    }

    /// <summary>
    /// Each sequence number is fixed to its position in the tree so Blazor's diff can match nodes
    /// across renders. The conditional alert and confirm blocks keep their numbers whether or not
    /// they are emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-view");
        builder.OpenComponent<NopeMode.Components.Auth.AuthShell>(2);
        builder.AddComponentParameter(3, "Title", "Sign in");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<TextInput>(5);
            content.AddComponentParameter(6, "Label", "Email");
            content.AddComponentParameter(7, "Type", "email");
            content.AddComponentParameter(8, "Value", _email);
            // TextInput can report null, which is stored as an empty string so _email never
            // becomes null; the password and device name handlers below do the same.
            content.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _email = v ?? string.Empty));
            content.CloseComponent();
            content.AddMarkupContent(10, "\n        <div style=\"height:8px\"></div>\n        ");
            content.OpenComponent<TextInput>(11);
            content.AddComponentParameter(12, "Label", "Password");
            content.AddComponentParameter(13, "Type", "password");
            content.AddComponentParameter(14, "Value", _password);
            content.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _password = v ?? string.Empty));
            content.CloseComponent();
            content.AddMarkupContent(16, "\n        <div style=\"height:8px\"></div>\n        ");
            content.OpenComponent<TextInput>(17);
            content.AddComponentParameter(18, "Label", "Device name");
            content.AddComponentParameter(19, "Type", "text");
            content.AddComponentParameter(20, "Value", _newDeviceName);
            content.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _newDeviceName = v ?? string.Empty));
            content.CloseComponent();
            content.AddMarkupContent(22, "\n\n        ");
            content.OpenElement(23, "div");
            content.AddAttribute(24, "class", "login-view-actions");
            content.OpenComponent<Button>(25);
            content.AddComponentParameter(26, "Variant", "primary");
            content.AddComponentParameter(27, "Disabled", _busy);
            // Wraps SubmitAsync in an EventCallback with this page as receiver, so Blazor
            // re-renders the page when the handler finishes.
            content.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            content.AddAttribute(29, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(30, (_busy ? "Signing in..." : "Sign in"));
            }));
            content.CloseComponent();
            content.AddMarkupContent(31, "\n            ");
            content.OpenComponent<Button>(32);
            content.AddComponentParameter(33, "Disabled", _busy);
            content.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToRegister));
            content.AddAttribute(35, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(36, "Create account");
            }));
            content.CloseComponent();
            content.AddMarkupContent(37, "\n            ");
            content.OpenComponent<Button>(38);
            content.AddComponentParameter(39, "Disabled", _busy);
            content.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DevLoginAsync));
            content.AddAttribute(41, "ChildContent", (RenderFragment)(label =>
            {
                label.AddContent(42, "Dev login");
            }));
            content.CloseComponent();
            content.CloseElement();
            // Shown only when _error holds text.
            if (!string.IsNullOrEmpty(_error))
            {
                content.OpenElement(43, "div");
                content.AddAttribute(44, "class", "login-view-alert");
                content.AddContent(45, _error);
                content.CloseElement();
            }
            // The Yes and No buttons both go through ConfirmDeviceReplace, which clears this flag
            // before it does anything else.
            if (_needsDeviceLogoutConfirm)
            {
                content.OpenElement(46, "div");
                content.AddAttribute(47, "class", "login-view-confirm");
                content.AddMarkupContent(48, "<div>Device already exists. Log out other sessions for this device?</div>\n                ");
                content.OpenElement(49, "div");
                content.AddAttribute(50, "class", "login-view-actions");
                content.OpenComponent<Button>(51);
                content.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeviceReplace(false)));
                content.AddAttribute(53, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(54, "No");
                }));
                content.CloseComponent();
                content.AddMarkupContent(55, "\n                    ");
                content.OpenComponent<Button>(56);
                content.AddComponentParameter(57, "Variant", "primary");
                content.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeviceReplace(true)));
                content.AddAttribute(59, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(60, "Yes");
                }));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(61, "\n\n    ");
        // The page's CSS is emitted through RazorStyle.Style next to the markup; spacing and
        // radius fall back to 8px and 6px when the theme variables are not defined.
        builder.OpenComponent<RazorStyle.Style>(62);
        builder.AddAttribute(63, "ChildContent", (RenderFragment)(styleBuilder =>
        {
            styleBuilder.AddMarkupContent(64, "\n        .login-view { }\n        .login-view-actions { display: flex; gap: var(--spacing-s, 8px); flex-wrap: wrap; }\n        .login-view-alert { margin-top: var(--spacing-s, 8px); padding: 10px; border: 1px solid #5a2a2a; background: #2a1b1b; color: #f88; border-radius: var(--radius-s, 6px); }\n        .login-view-confirm { margin-top: var(--spacing-s, 8px); padding: 10px; border: 1px solid #555; background: #161616; border-radius: var(--radius-s, 6px); display: flex; flex-direction: column; gap: var(--spacing-s, 8px); }\n    ");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
