/*
 * Renders a bordered card with three areas: an optional header holding Title and HeaderActions, a
 * content area for ChildContent, and an optional footer for FooterActions. Size and Variant each
 * add at most one modifier class. The shared stylesheet is emitted after the card through
 * RazorStyle.Style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NopeMode.Components.Ui;

public class Card : ComponentBase
{
    private const string Styles = """
        .ui-card {
            background: var(--color-bg-elevated);
            border: 1px solid var(--color-border);
            border-radius: var(--radius-m);
            overflow: hidden;
            transition: transform var(--transition-normal), box-shadow var(--transition-normal);
        }

        .ui-card.ui-card-interactive:hover {
            transform: translateY(-2px);
            box-shadow: var(--shadow-m);
        }

        .ui-card.ui-card-small {
            border-radius: var(--radius-s);
        }

        .ui-card-header {
            display: flex;
            align-items: center;
            gap: var(--spacing-s);
            padding: var(--spacing-m);
            border-bottom: 1px solid var(--color-border);
            background: rgba(255, 255, 255, 0.02);
        }

        .ui-card-title {
            font-weight: 600;
            font-size: var(--font-size-l);
            flex: 1;
        }

        .ui-card-header-actions {
            display: flex;
            align-items: center;
            gap: var(--spacing-s);
        }

        .ui-card-content {
            padding: var(--spacing-m);
        }

        .ui-card.ui-card-small .ui-card-content {
            padding: var(--spacing-s);
        }

        .ui-card-footer {
            padding: var(--spacing-m);
            border-top: 1px solid var(--color-border);
            background: rgba(255, 255, 255, 0.01);
        }
        """;

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public RenderFragment? FooterActions { get; set; }

    [Parameter]
    public string Size { get; set; } = "default"; // "default" | "small"

    [Parameter]
    public string Variant { get; set; } = "default"; // "default" | "interactive"

    /// <summary>
    /// Only "small" adds a class, which shrinks the corner radius and the content padding; every
    /// other value keeps the default look.
    /// </summary>
    private string SizeClass => Size switch
    {
        "small" => "ui-card-small",
        _ => string.Empty
    };

    /// <summary>
    /// Only "interactive" adds the hover lift and shadow; other values leave the card static.
    /// </summary>
    private string VariantClass => Variant switch
    {
        "interactive" => "ui-card-interactive",
        _ => string.Empty
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // With default Size and Variant this is "ui-card" plus two trailing spaces; Size="small"
        // gives "ui-card ui-card-small" plus one.
        builder.AddAttribute(1, "class", $"ui-card {SizeClass} {VariantClass}");

        // The header exists only when Title is non-empty, so HeaderActions passed without a Title
        // are never rendered.
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ui-card-header");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "ui-card-title");
            builder.AddContent(6, Title);
            builder.CloseElement();

            // The title has flex: 1 and takes the remaining width, so the actions that follow it
            // sit at the right edge of the header.
            if (HeaderActions is not null)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "ui-card-header-actions");
                builder.AddContent(9, HeaderActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The content area is always rendered; when ChildContent is null it is an empty padded
        // div.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "ui-card-content");
        builder.AddContent(12, ChildContent);
        builder.CloseElement();

        // The footer appears whenever FooterActions is set, whether or not there is a Title.
        if (FooterActions is not null)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "ui-card-footer");
            builder.AddContent(15, FooterActions);
            builder.CloseElement();
        }

        // Closes the outer card div, so the style block below is a sibling of the card rather than
        // a child.
        builder.CloseElement();

        builder.AddMarkupContent(16, "\n\n");

        builder.OpenComponent<RazorStyle.Style>(17);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(styleBuilder => styleBuilder.AddMarkupContent(19, Styles)));
        builder.CloseComponent();
    }
}
