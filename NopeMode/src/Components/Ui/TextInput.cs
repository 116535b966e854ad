/*
 * Renders a labelled text field that keeps no copy of its own value. It shows the Value parameter
 * and reports each keystroke through ValueChanged, so the parent must store the text and pass it
 * back as Value. The label element wraps both the caption and the field, so clicking the caption
 * focuses the input. Its styles are emitted through RazorStyle.Style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace NopeMode.Components.Ui;

public class TextInput : ComponentBase
{
    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Passed straight into the input's type attribute; the login page, for example, uses email and
    /// password.
    /// </summary>
    [Parameter]
    public string Type { get; set; } = "text";

    /// <summary>
    /// Converts the browser's value to a string; a missing value gives null, so callers should
    /// coalesce it, as the login page does with ?? string.Empty.
    /// </summary>
    private async Task OnInput(ChangeEventArgs e)
    {
        await ValueChanged.InvokeAsync(e.Value?.ToString());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "ui-text-input");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "ui-text-input-label");
        builder.AddContent(4, Label);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n    ");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "class", "ui-text-input-field");
        builder.AddAttribute(8, "type", Type);
        // One-way from the parent: after the parent stores the text from ValueChanged, the next
        // render writes the same text back here.
        builder.AddAttribute(9, "value", Value);
        // oninput fires on every keystroke rather than on blur, so the parent's field already
        // holds the current text when a button is clicked.
        builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n\n");
        builder.OpenComponent<RazorStyle.Style>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(styleBuilder =>
        {
            styleBuilder.AddMarkupContent(14, "\n    .ui-text-input {\n        display: flex;\n        flex-direction: column;\n        gap: var(--spacing-s);\n    }\n\n    .ui-text-input-label {\n        font-size: var(--font-size-s);\n        color: var(--color-text-muted);\n        font-weight: 500;\n    }\n\n    .ui-text-input-field {\n        background: var(--color-bg);\n        color: var(--color-text);\n        border: 1px solid var(--color-border);\n        border-radius: var(--radius-s);\n        padding: var(--spacing-s) var(--spacing-m);\n        font-size: var(--font-size-m);\n        transition: border-color var(--transition-normal);\n        box-sizing: border-box;\n        min-height: 40px;\n    }\n\n    .ui-text-input-field:focus {\n        outline: none;\n        border-color: var(--color-primary);\n        box-shadow: 0 0 0 2px rgba(45, 108, 223, 0.2);\n    }\n\n    .ui-text-input-field:hover:not(:focus) {\n        border-color: var(--color-text-muted);\n    }\n\n    .ui-text-input-field::placeholder {\n        color: var(--color-text-muted);\n        opacity: 0.6;\n    }\n");
        }));
        builder.CloseComponent();
    }
}
