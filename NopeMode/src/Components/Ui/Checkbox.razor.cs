/*
 * Renders a custom checkbox as a label that wraps three parts: a native input with its own drawing
 * hidden, a span that draws the box and tick, and optional text. The component keeps no state of
 * its own. It displays the Checked parameter and reports each browser change through
 * CheckedChanged, and never assigns Checked itself. Styles are emitted alongside through
 * RazorStyle.Style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NopeMode.Helpers;

namespace NopeMode.Components.Ui;

public class Checkbox : ComponentBase
{
    private const string Styles = """
        .ui-checkbox {
            display: inline-flex;
            align-items: center;
            gap: var(--spacing-s);
            cursor: pointer;
            user-select: none;
            transition: opacity var(--transition-normal);
        }

        .ui-checkbox-vertical {
            flex-direction: column;
        }

        .ui-checkbox:has(.ui-checkbox-input:disabled) {
            opacity: 0.5;
            cursor: not-allowed;
        }

        .ui-checkbox-input {
            appearance: none;
            width: 18px;
            height: 18px;
            margin: 0;
            position: relative;
        }

        .ui-checkbox-checkmark {
            position: absolute;
            width: 18px;
            height: 18px;
            border: 2px solid var(--color-border);
            border-radius: var(--radius-s);
            background: var(--color-bg);
            transition: all var(--transition-normal);
            will-change: transform, box-shadow, background;
            display: flex;
            align-items: center;
            justify-content: center;
        }

        .ui-checkbox-checkmark::before {
            content: '';
            position: absolute;
            width: 100%;
            height: 100%;
            border-radius: inherit;
            background: var(--color-primary);
            opacity: 0;
            transform: scale(0.2);
        }

        .ui-checkbox-checkmark::after {
            content: '';
            width: 6px;
            height: 10px;
            border: 2px solid white;
            border-top: none;
            border-left: none;
            transform: rotate(45deg) scale(0);
            transition: transform var(--transition-normal);

            /* better visual centering */
            margin-bottom: 2px;
        }

        .ui-checkbox-input:checked + .ui-checkbox-checkmark {
            background: var(--color-primary);
            border-color: var(--color-primary);
            animation: checkboxPop 160ms ease-out;
        }

        .ui-checkbox-input:checked + .ui-checkbox-checkmark::after {
            transform: rotate(45deg) scale(1);
        }

        .ui-checkbox-input:checked + .ui-checkbox-checkmark::before {
            animation: checkboxRipple 360ms ease-out;
        }

        .ui-checkbox:hover:not(:has(.ui-checkbox-input:disabled)) .ui-checkbox-checkmark {
            border-color: var(--color-primary);
        }

        .ui-checkbox-input:focus + .ui-checkbox-checkmark {
            box-shadow: 0 0 0 2px rgba(45, 108, 223, 0.2);
        }

        .ui-checkbox-label {
            font-size: var(--font-size-m);
            color: var(--color-text);
        }

        @keyframes checkboxPop {
            0% {
                transform: scale(0.92);
            }
            100% {
                transform: scale(1);
            }
        }

        @keyframes checkboxRipple {
            0% {
                opacity: 0.25;
                transform: scale(0.2);
            }
            80% {
                opacity: 0;
                transform: scale(1.6);
            }
            100% {
                opacity: 0;
                transform: scale(1.6);
            }
        }
        """;

    [Parameter]
    public bool Checked { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool Vertical { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public EventCallback<bool> CheckedChanged { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Converts the change event to a bool; a Value that is not a boolean, such as null, is
    /// reported as false.
    /// </summary>
    private async Task OnCheckedChanged(ChangeEventArgs e)
    {
        var isChecked = e.Value is bool b && b;
        await CheckedChanged.InvokeAsync(isChecked);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        // The ui-checkbox-vertical class switches the label to flex-direction: column, stacking
        // the box above the text.
        builder.AddAttribute(1, "class", "ui-checkbox " + RazorHelper.If(Vertical, "ui-checkbox-vertical"));

        // The native input keeps its checkbox behaviour and focus, but appearance: none hides it.
        // Its :checked and :focus states style the checkmark span through the + selector, so that
        // span must come directly after the input.
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "ui-checkbox-input");
        builder.AddAttribute(4, "type", "checkbox");
        // Checked and Disabled are boolean attributes that Blazor omits when false. A disabled
        // input also dims the whole label and blocks its hover border through :has.
        builder.AddAttribute(5, "checked", Checked);
        builder.AddAttribute(6, "disabled", Disabled);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCheckedChanged));
        builder.CloseElement();

        // The checkmark span is static markup. Its ::before ripple and ::after tick animate purely
        // from the input's :checked state.
        builder.AddMarkupContent(8, "\n    <span class=\"ui-checkbox-checkmark\"></span>");

        // Label takes precedence: when it is non-empty, ChildContent is ignored, and when neither
        // is set no text span is rendered.
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "ui-checkbox-label");
            builder.AddContent(11, Label);
            builder.CloseElement();
        }
        else if (ChildContent is not null)
        {
            // Keeps its own sequence numbers, separate from the Label branch, so the renderer
            // never matches one span against the other.
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "ui-checkbox-label");
            builder.AddContent(14, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();

        // The style block follows the label as a sibling, so every checkbox renders its own copy
        // of the stylesheet.
        builder.AddMarkupContent(15, "\n\n");

        builder.OpenComponent<RazorStyle.Style>(16);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(styleBuilder => styleBuilder.AddMarkupContent(18, Styles)));
        builder.CloseComponent();
    }
}
