/*
 * Renders a styled HTML button whose CSS classes come from the Variant and Color parameters plus
 * any extra Class. Clicks are forwarded to the caller's OnClick callback. The style rules are
 * emitted next to the button through RazorStyle.Style, so each instance carries the same
 * stylesheet text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NopeMode.Components.Ui;

public class Button : ComponentBase
{
    private const string Styles = """
        .ui-button {
            appearance: none;
            border-radius: var(--radius-s);
            padding: var(--spacing-s) var(--spacing-m);
            cursor: pointer;
            border: 1px solid var(--color-border);
            background: transparent;
            color: var(--color-text);
            font-size: var(--font-size-m);
            font-weight: 500;
            transition: all var(--transition-normal);
            box-sizing: border-box;
            min-height: 40px;
            display: inline-flex;
            align-items: center;
            justify-content: center;
            text-decoration: none;
            user-select: none;
        }

        .ui-button:hover:not(:disabled) {
            background: rgba(255, 255, 255, 0.05);
            border-color: var(--color-text-muted);
        }

        .ui-button.ui-button-primary {
            background: var(--color-primary);
            border-color: var(--color-primary);
            color: white;
        }

        .ui-button.ui-button-primary:hover:not(:disabled) {
            background: var(--color-primary-hover);
            border-color: var(--color-primary-hover);
        }

        .ui-button.ui-button-outline {
            background: transparent;
        }

        .ui-button.ui-button-danger {
            border-color: var(--color-danger);
            color: var(--color-danger-text);
        }

        .ui-button.ui-button-danger:hover:not(:disabled) {
            background: rgba(170, 68, 68, 0.1);
        }

        .ui-button:disabled {
            opacity: 0.5;
            cursor: not-allowed;
        }

        .ui-button:active:not(:disabled) {
            transform: scale(0.98);
        }
        """;

    [Parameter]
    public string Variant { get; set; } = "default"; // "default" | "primary" | "outline"

    [Parameter]
    public string Color { get; set; } = "default"; // "default" | "danger"

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string Class { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Any value other than "primary" or "outline", including "default" or a misspelling, yields an
    /// empty string, which leaves the base ui-button look.
    /// </summary>
    private string VariantClass => Variant switch
    {
        "primary" => "ui-button-primary",
        "outline" => "ui-button-outline",
        _ => string.Empty
    };

    /// <summary>
    /// Only "danger" adds a class, and it combines with any variant: Variant="primary" with
    /// Color="danger" gives the classes ui-button, ui-button-primary and ui-button-danger.
    /// </summary>
    private string ColorClass => Color switch
    {
        "danger" => "ui-button-danger",
        _ => string.Empty
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        // Empty parts leave extra spaces in the class string; with all defaults it is "ui-button"
        // followed by three spaces, which browsers ignore.
        builder.AddAttribute(1, "class", $"ui-button {VariantClass} {ColorClass} {Class}");
        // A false value makes Blazor omit the disabled attribute. When true, the :disabled rules
        // dim the button and suppress the hover and press effects.
        builder.AddAttribute(2, "disabled", Disabled);
        // Re-wraps the parent's OnClick with this component as the receiver, so the parent's
        // handler runs on each click.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
        builder.AddContent(4, ChildContent);
        builder.CloseElement();

        builder.AddMarkupContent(5, "\n\n");

        builder.OpenComponent<RazorStyle.Style>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(styleBuilder => styleBuilder.AddMarkupContent(8, Styles)));
        builder.CloseComponent();
    }
}
