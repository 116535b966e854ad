/*
 * Renders a round button in fixed position, pinned to one of four screen corners, and emits its
 * own stylesheet through RazorStyle.Style. Size and Position strings are mapped to modifier
 * classes, and clicks are forwarded to the parent's OnClick. Each corner's offset adds the nav bar
 * or status bar height, a shared offset and the device's safe-area inset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace NopeMode.Components.Ui;

public class FloatingActionButton : ComponentBase
{
    /// <summary>
    /// Sent as the HTML title attribute, which the browser shows as a tooltip; a null value leaves
    /// the attribute out.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string Size { get; set; } = "default";

    [Parameter]
    public string Position { get; set; } = "bottom-right";

    /// <summary>
    /// Sizes it does not recognise, including default, add no class and keep the --fab-size
    /// dimensions; small and large switch to fixed 40px and 72px squares.
    /// </summary>
    private string SizeClass => Size switch
    {
        "small" => "ui-fab-small",
        "large" => "ui-fab-large",
        _ => string.Empty
    };

    /// <summary>
    /// Unlike SizeClass, this fallback is a real class: any Position it does not recognise, such as
    /// a misspelling, still pins the button to the bottom-right, so a corner class is always
    /// present.
    /// </summary>
    private string PositionClass => Position switch
    {
        "bottom-left" => "ui-fab-bottom-left",
        "top-right" => "ui-fab-top-right",
        "top-left" => "ui-fab-top-left",
        _ => "ui-fab-bottom-right"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        // Example: Size large with Position top-left gives "ui-fab ui-fab-large ui-fab-top-left";
        // with Size default the size slot is empty and leaves a double space.
        builder.AddAttribute(1, "class", "ui-fab " + SizeClass + " " + PositionClass);
        builder.AddAttribute(2, "title", Title);
        // A false value omits the attribute; a true value disables the button, and the CSS dims it
        // and stops the hover scale.
        builder.AddAttribute(3, "disabled", Disabled);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n\n");
        // Bottom corners add --nav-height and top corners add --status-bar-height to --fab-offset,
        // plus env(safe-area-inset-*), which is 0 on devices without insets. z-index falls back to
        // 1000 when --z-overlay is not defined.
        builder.OpenComponent<RazorStyle.Style>(7);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(styleBuilder =>
        {
            styleBuilder.AddMarkupContent(9, "\n    .ui-fab {\n        position: fixed;\n        width: var(--fab-size);\n        height: var(--fab-size);\n        border-radius: var(--radius-full);\n        background: var(--color-primary);\n        color: white;\n        border: none;\n        font-size: 24px;\n        font-weight: 500;\n        cursor: pointer;\n        box-shadow: var(--shadow-l);\n        transition: all var(--transition-normal);\n        z-index: var(--z-overlay, 1000);\n        display: flex;\n        align-items: center;\n        justify-content: center;\n        user-select: none;\n    }\n\n    .ui-fab:hover:not(:disabled) {\n        background: var(--color-primary-hover);\n        transform: scale(1.05);\n        box-shadow: var(--shadow-l), 0 0 20px rgba(45, 108, 223, 0.3);\n    }\n\n    .ui-fab:active:not(:disabled) {\n        transform: scale(0.95);\n    }\n\n    .ui-fab:disabled {\n        opacity: 0.5;\n        cursor: not-allowed;\n    }\n\n    .ui-fab.ui-fab-small {\n        width: 40px;\n        height: 40px;\n        font-size: 18px;\n    }\n\n    .ui-fab.ui-fab-large {\n        width: 72px;\n        height: 72px;\n        font-size: 28px;\n    }\n\n    .ui-fab.ui-fab-bottom-right {\n        bottom: calc(var(--nav-height) + var(--fab-offset) + env(safe-area-inset-bottom));\n        right: calc(var(--fab-offset) + env(safe-area-inset-right));\n    }\n\n    .ui-fab.ui-fab-bottom-left {\n        bottom: calc(var(--nav-height) + var(--fab-offset) + env(safe-area-inset-bottom));\n        left: calc(var(--fab-offset) + env(safe-area-inset-left));\n    }\n\n    .ui-fab.ui-fab-top-right {\n        top: calc(var(--status-bar-height) + var(--fab-offset) + env(safe-area-inset-top));\n        right: calc(var(--fab-offset) + env(safe-area-inset-right));\n    }\n\n    .ui-fab.ui-fab-top-left {\n        top: calc(var(--status-bar-height) + var(--fab-offset) + env(safe-area-inset-top));\n        left: calc(var(--fab-offset) + env(safe-area-inset-left));\n    }\n");
        }));
        builder.CloseComponent();
    }
}
