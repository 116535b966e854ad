/*
 * Builds the settings page from two cards: an account card with the signed-in email from
 * AuthService and a log-out button, and an admin card whose content and title switch on
 * UserConfigService.IsEditing. Outside edit mode, the admin card takes an admin code and calls
 * TryStartEditing, turning the result into an error message. Inside edit mode, its buttons call
 * StopEditing either to save or, with discard, to drop the changes. All three edit handlers share
 * the _busy flag, which also disables their buttons while a call is pending. OnInitialized
 * attaches to OnConfigUpdated through UpdateOn.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NopeMode.Components.Ui;
using NopeMode.Services;
using NopeMode.Shared.Services;
using RazorStyle;

namespace NopeMode.Components.Pages;

[Authorize]
[Route("/settings")]
public class Settings : ReactiveComponent
{
    [Inject] private UserConfigService UserConfigService { get; set; } = default!;
    [Inject] private AuthService Auth { get; set; } = default!;
    
    /// <summary>
    /// Set around each awaited service call, checked at the top of every edit handler, and passed
    /// as Disabled to the admin buttons.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Holds the last failure from EnterEditAsync. It is shown under the enter button only while
    /// not editing, and only a successful entry clears it.
    /// </summary>
    private string? _error;
    private bool _disableSaveExit;

    /// <summary>
    /// Holds what the password box shows. The Value/ValueChanged pair keeps it in step with each
    /// value the input reports.
    /// </summary>
    private string _adminCode = string.Empty;

    private const string PageStyles = "\n        .settings-page {\n            display: flex;\n            flex-direction: column;\n            gap: var(--spacing-l);\n        }\n\n        .settings-row {\n            display: flex;\n            align-items: center;\n            gap: var(--spacing-m);\n        }\n\n        .settings-label {\n            width: 140px;\n            color: #bbb;\n        }\n\n        .settings-value {\n            flex: 1;\n        }\n\n        .settings-actions {\n            margin-top: var(--spacing-s);\n            display: flex;\n            gap: var(--spacing-s);\n        }\n\n        .settings-error {\n            color: #f88;\n            border: 1px solid #633;\n            background: #211;\n            padding: 8px 10px;\n            border-radius: 6px;\n            margin-top: 6px;\n        }\n\n        .settings-hint {\n            color: #bbb;\n        }\n\n        .settings-edit-enter-button {\n            margin-top: var(--spacing-s);\n        }\n    ";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-page");

        RenderFragment accountContent = content =>
        {
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "settings-row");
            content.AddMarkupContent(7, "<div class=\"settings-label\">Email</div>\n                ");
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "settings-value");
            content.AddContent(10, Auth.State.Email);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(11, "\n            ");
            content.OpenElement(12, "div");
            content.AddAttribute(13, "class", "settings-actions");
            content.OpenComponent<Button>(14);
            // The handler awaits AuthService.RequestLogout and does nothing else on this page.
            content.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
            content.AddComponentParameter(16, "Color", "danger");
            content.AddAttribute(17, "ChildContent", TextFragment(18, "Log out"));
            content.CloseComponent();
            content.CloseElement();
        };

        builder.OpenComponent<Card>(2);
        builder.AddComponentParameter(3, "Title", "Account");
        builder.AddAttribute(4, "ChildContent", accountContent);
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n\n    ");

        RenderFragment adminContent = content =>
        {
            // This check runs each time the fragment renders, so the card swaps between entry and
            // exit controls when IsEditing changes and the page re-renders.
            if (!UserConfigService.IsEditing)
            {
                content.OpenComponent<TextInput>(23);
                content.AddComponentParameter(24, "Label", "Admin code");
                content.AddComponentParameter(25, "Type", "password");
                content.AddComponentParameter(26, "Value", _adminCode);
                // Stores the new value without other work, and the input's next render receives it
                // back as Value.
                content.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _adminCode = value; }));
                content.CloseComponent();
                content.AddMarkupContent(28, "\n                ");
                content.OpenComponent<Button>(29);
                content.AddComponentParameter(30, "Variant", "primary");
                content.AddComponentParameter(31, "Disabled", _busy);
                content.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EnterEditAsync));
                content.AddComponentParameter(33, "Class", "settings-edit-enter-button");
                content.AddAttribute(34, "ChildContent", TextFragment(35, "Enter edit mode"));
                content.CloseComponent();

                if (!string.IsNullOrEmpty(_error))
                {
                    content.OpenElement(36, "div");
                    content.AddAttribute(37, "class", "settings-error");
                    content.AddContent(38, _error);
                    content.CloseElement();
                }
            }
            else
            {
                content.OpenComponent<Button>(39);
                content.AddComponentParameter(40, "Disabled", _busy);
                content.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardAndExitAsync));
                content.AddAttribute(42, "ChildContent", TextFragment(43, "Discard and exit"));
                content.CloseComponent();
                content.AddMarkupContent(44, "\n                ");
                content.OpenComponent<Button>(45);
                content.AddComponentParameter(46, "Variant", "primary");
                // Save is also blocked by _disableSaveExit, while Discard depends on _busy alone.
                content.AddComponentParameter(47, "Disabled", _busy || _disableSaveExit);
                content.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAndExitAsync));
                RenderFragment saveLabel = label => label.AddMarkupContent(50, "\n                    Save and exit edit mode\n                ");
                content.AddAttribute(49, "ChildContent", saveLabel);
                content.CloseComponent();
            }
        };

        builder.OpenComponent<Card>(20);
        // The title follows the same IsEditing check as the card body, so the title and the
        // controls always agree.
        builder.AddComponentParameter(21, "Title", UserConfigService.IsEditing ? "Exit admin mode" : "Enter admin mode");
        builder.AddAttribute(22, "ChildContent", adminContent);
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\n\n\n    ");

        RenderFragment styles = style => style.AddMarkupContent(54, PageStyles);
        builder.OpenComponent<Style>(52);
        builder.AddAttribute(53, "ChildContent", styles);
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        UpdateOn(x => UserConfigService.OnConfigUpdated += x, x => UserConfigService.OnConfigUpdated -= x);
    }

    private static RenderFragment TextFragment(int sequence, string text) => b => b.AddContent(sequence, text);

    private async Task Logout()
    {
        await Auth.RequestLogout();
    }
    
    /// <summary>
    /// These handlers ignore clicks while a request is running; _busy disables the buttons until it
    /// ends.
    /// </summary>
    private async Task EnterEditAsync()
    {
        if (_busy) return;
        _busy = true;
        // A null result means the device gave no answer and maps to the offline message. Any enum
        // value not listed falls through to "Unknown error.".
        var result = await UserConfigService.TryStartEditing(_adminCode);
        _busy = false;

        switch (result)
        {
            case EditModeEnterResult.Success:
                // Success clears any earlier message, and the card shows the exit buttons once
                // IsEditing reports true.
                _error = null;
                break;
            case EditModeEnterResult.InvalidAdminCode:
                _error = "Invalid admin code.";
                break;
            case EditModeEnterResult.LockHeldByAnotherDevice:
                _error = "Another user is already editing the configuration.";
                break;
            case null:
                _error = "Device is offline.";
                break;
            default:
                _error = "Unknown error.";
                break;
        }
    }

    private async Task SaveAndExitAsync()
    {
        if (_busy) return;
        _busy = true;
        // Passes no discard argument, so this is the saving exit. DiscardAndExitAsync differs only
        // by passing discard: true.
        await UserConfigService.StopEditing();
        _busy = false;
    }

    private async Task DiscardAndExitAsync()
    {
        if (_busy) return;
        _busy = true;
        await UserConfigService.StopEditing(discard: true);
        _busy = false;
    }
}
