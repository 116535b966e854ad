/*
 * Renders the top header bar: a fixed title, a spacer that pushes the status block to the right,
 * and two status lines. The first line shows the hub connection state and the second shows the
 * edit-mode text from AppStateText. OnInitialized hands UpdateOn add/remove delegate pairs for the
 * hub's OnStateChanged event and the config service's OnConfigUpdated event, which are the two
 * sources the status lines read. Styling is emitted inline through a Style component that holds
 * the BarStyles sheet.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NopeMode.Components.Ui;
using NopeMode.Services;
using RazorStyle;

namespace NopeMode.Components.Layout;

public class AppStateBar : ReactiveComponent
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private UserConfigService UserConfigService { get; set; } = default!;
    [Inject] private HubConnectionService HubConnectionService { get; set; } = default!;

    /// <summary>
    /// The class names here must match those written in BuildRenderTree. The var() fallbacks (8px,
    /// 12px) apply when the spacing custom properties are not defined on the page.
    /// </summary>
    private const string BarStyles = "\n    .app-state-bar {\n        display: flex;\n        align-items: center;\n        gap: var(--spacing-s, 8px);\n        padding: var(--spacing-s, 8px) var(--spacing-m, 12px);\n        background: #1e1e1e;\n        border-bottom: 1px solid #2a2a2a;\n    }\n\n    .app-state-bar-title {\n        font-size: 16px;\n        font-weight: 600;\n    }\n\n    .app-state-bar-spacer {\n        flex: 1;\n    }\n\n    .app-state-bar-status {\n        text-align: right;\n    }\n\n    .app-state-bar-status .app-state-bar-status-line {\n        font-size: 12px;\n        color: #bbb;\n    }\n\n    .app-state-bar-status .app-state-bar-status-line-small {\n        font-size: 10px;\n    }\n\n    .app-state-bar-ml-2 {\n        margin-left: 8px;\n    }\n";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "app-state-bar");
        builder.AddMarkupContent(2, "<div class=\"app-state-bar-title\">NopeMode</div>\n    <div class=\"app-state-bar-spacer\"></div>\n    ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "app-state-bar-status");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "app-state-bar-status-line");
        builder.AddContent(7, HubConnectionService.State);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n        ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "app-state-bar-status-line app-state-bar-status-line-small");
        builder.AddContent(11, AppStateText());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n\n");

        // The style fragment gets its own builder, so its sequence number 15 is separate from the
        // outer numbering, where 13 and 14 open and fill the Style component.
        RenderFragment styles = style => style.AddMarkupContent(15, BarStyles);
        builder.OpenComponent<Style>(13);
        builder.AddAttribute(14, "ChildContent", styles);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Each call gives UpdateOn a matching add and remove delegate, so the same handler can be
        // attached to the event and later detached from it.
        UpdateOn(x => HubConnectionService.OnStateChanged += x, x => HubConnectionService.OnStateChanged -= x);
        UpdateOn(x => UserConfigService.OnConfigUpdated += x, x => UserConfigService.OnConfigUpdated -= x);
    }
    
    /// <summary>
    /// Shows the lock expiry converted to local time in the short-time format, for example "Editing
    /// until 16:30" in a 24-hour culture. If EditingUntil is null, the ?. yields null and the text
    /// ends after "Editing until ".
    /// </summary>
    public string AppStateText() =>
        UserConfigService.IsEditing ? $"Editing until {UserConfigService.EditingUntil?.ToLocalTime():t}" : "View-only";
}
