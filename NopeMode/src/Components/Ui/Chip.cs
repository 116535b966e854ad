/*
 * Renders a pill-shaped button whose look comes from up to three modifier classes, and emits its
 * own stylesheet through RazorStyle.Style. Active, Variant and Size each map to one class or to an
 * empty string. Clicks are forwarded to the parent's OnClick callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace NopeMode.Components.Ui;

public class Chip : ComponentBase
{
    [Parameter]
    public bool Active { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string Variant { get; set; } = "default";

    [Parameter]
    public string Size { get; set; } = "default";

    /// <summary>
    /// Only the exact string primary adds a class; any other value, including default, keeps the
    /// base look.
    /// </summary>
    private string VariantClass => Variant == "primary" ? "ui-chip-primary" : string.Empty;

    /// <summary>
    /// Only the exact string small is recognised.
    /// </summary>
    private string SizeClass => Size == "small" ? "ui-chip-small" : string.Empty;

    private string StateClass => Active ? "ui-chip-active" : string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        // Example: Variant primary, Size default and Active true give "ui-chip ui-chip-primary
        // ui-chip-active". The doubled space left by the empty size class is ignored by the
        // browser.
        builder.AddAttribute(1, "class", "ui-chip " + VariantClass + " " + SizeClass + " " + StateClass);
        // Blazor omits a boolean attribute when it is false, so the button is disabled only when
        // Disabled is true. The :disabled rules then dim it and turn off the hover and press
        // effects.
        builder.AddAttribute(2, "disabled", Disabled);
        // Forwards the parent's callback; if none was set, a click invokes nothing.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Setting type to button stops a chip inside a form from submitting that form.
        builder.AddAttribute(4, "type", "button");
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n\n");
        // When Active and primary are both set, the two rules have equal specificity, so the later
        // primary rule wins for background, border and text colour.
        builder.OpenComponent<RazorStyle.Style>(7);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(styleBuilder =>
        {
            styleBuilder.AddMarkupContent(9, "\n    .ui-chip {\n        appearance: none;\n        background: transparent;\n        color: var(--color-text);\n        border: 1px solid var(--color-border);\n        padding: var(--spacing-xs) var(--spacing-s);\n        border-radius: var(--radius-full);\n        cursor: pointer;\n        font-size: var(--font-size-s);\n        font-weight: 500;\n        transition: all var(--transition-normal);\n        user-select: none;\n        display: inline-flex;\n        align-items: center;\n        justify-content: center;\n        min-height: 32px;\n        white-space: nowrap;\n    }\n\n    .ui-chip:hover:not(:disabled) {\n        background: rgba(255, 255, 255, 0.05);\n        border-color: var(--color-text-muted);\n    }\n\n    .ui-chip.ui-chip-active {\n        border-color: var(--color-primary);\n        color: var(--color-primary);\n        background: rgba(45, 108, 223, 0.1);\n    }\n\n    .ui-chip.ui-chip-primary {\n        background: var(--color-primary);\n        border-color: var(--color-primary);\n        color: white;\n    }\n\n    .ui-chip.ui-chip-primary:hover:not(:disabled) {\n        background: var(--color-primary-hover);\n        border-color: var(--color-primary-hover);\n    }\n\n    .ui-chip.ui-chip-small {\n        padding: calc(var(--spacing-xs) / 2) var(--spacing-xs);\n        font-size: var(--font-size-xs);\n        min-height: 24px;\n    }\n\n    .ui-chip:disabled {\n        opacity: 0.5;\n        cursor: not-allowed;\n    }\n\n    .ui-chip:active:not(:disabled) {\n        transform: scale(0.98);\n    }\n");
        }));
        builder.CloseComponent();
    }
}
