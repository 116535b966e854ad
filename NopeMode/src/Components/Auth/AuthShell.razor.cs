/*
 * Renders a centered card with a title line above caller-supplied content, and emits its own CSS
 * through the RazorStyle Style component. BuildRenderTree nests the title and ChildContent inside
 * the card div, closes both divs, then adds the Style component whose fragment injects ShellCss.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RazorStyle;

namespace NopeMode.Components.Auth;

public class AuthShell : ComponentBase
{
    /// <summary>
    /// Colors, spacing and radius read CSS custom properties, falling back to the literal value
    /// when a variable is undefined.
    /// </summary>
    private const string ShellCss =
        "\n    .auth-shell { display: grid; place-items: center; min-height: calc(100vh - 2 * var(--spacing-m, 12px)); }" +
        "\n    .auth-shell-card { width: min(420px, 100%); background: var(--color-bg-elev, #1b1b1b); border: 1px solid var(--color-border, #2a2a2a); padding: var(--spacing-l, 16px); border-radius: var(--radius-m, 10px); box-sizing: border-box; }" +
        "\n    .auth-shell-title { font-size: 16px; font-weight: 600; margin-bottom: var(--spacing-m, 12px); }\n";

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are constant literals so Blazor's diffing can match frames between
        // renders; keep them unique and fixed.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "auth-shell");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "auth-shell-card");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "auth-shell-title");
        builder.AddContent(6, Title);
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n        ");
        builder.AddContent(8, ChildContent);

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n\n");

        builder.OpenComponent<Style>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(styleBuilder => styleBuilder.AddMarkupContent(12, ShellCss)));
        builder.CloseComponent();
    }
}
