/*
 * Lists the user's schedules as cards in a grid, or shows an empty-state message when
 * VisibleConfig has none, with a floating + button that opens the detail page for a new entry.
 * Each card shows a level chip, the formatted days, the time range and the AppliesTo text, plus
 * edit and delete buttons that stay disabled unless UserConfigService.IsEditing. Deleting takes
 * two steps: the trash button records the card's id in _pendingDeleteId, which makes that card's
 * footer show a confirm prompt, and confirming removes the schedule from the service's Draft. On
 * initialization the page attaches to OnConfigUpdated before awaiting Refresh.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NopeMode.Components.Ui;
using NopeMode.Services;
using NopeMode.Shared;
using RazorStyle;

namespace NopeMode.Components.Pages;

[Authorize]
[Route("/schedules")]
public class Schedules : ReactiveComponent
{
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private UserConfigService UserConfigService { get; set; } = default!;

    /// <summary>
    /// Holds the id of the one card whose footer currently shows the delete prompt, and null means
    /// no card does. Because it is a single field, opening the prompt on a second card moves it
    /// there.
    /// </summary>
    private Guid? _pendingDeleteId = null;

    private const string PageStyles = "\n        .schedules-page {\n            height: 100%;\n            display: flex;\n            flex-direction: column;\n        }\n\n        .schedules-page-empty-state {\n            flex: 1;\n            display: flex;\n            align-items: center;\n            justify-content: center;\n            padding: var(--spacing-xl);\n        }\n\n        .schedules-page-empty-state-text {\n            background: var(--color-bg-elevated);\n            border: 1px solid var(--color-border);\n            border-radius: var(--radius-m);\n            padding: var(--spacing-l);\n            text-align: center;\n            color: var(--color-text-muted);\n        }\n\n        .schedules-page-grid {\n            display: grid;\n            grid-template-columns: repeat(auto-fill, minmax(280px, 1fr));\n            gap: var(--spacing-l);\n            margin-bottom: calc(var(--fab-size) + var(--fab-offset) + var(--spacing-l));\n        }\n\n        .schedules-page-card-content {\n            display: flex;\n            flex-direction: column;\n            gap: var(--spacing-s);\n        }\n\n        .schedules-page-card-info {\n            color: var(--color-text);\n            font-size: var(--font-size-m);\n        }\n\n        .schedules-page-card-meta {\n            color: var(--color-text-muted);\n            font-size: var(--font-size-s);\n        }\n\n        .schedules-page-card-confirm {\n            padding: var(--spacing-m);\n            border-top: 1px solid var(--color-border);\n            background: rgba(170, 68, 68, 0.05);\n            display: flex;\n            flex-direction: column;\n            gap: var(--spacing-s);\n        }\n\n        .schedules-page-card-confirm-text {\n            font-weight: 500;\n            color: var(--color-danger-text);\n        }\n\n        .schedules-page-card-confirm-actions {\n            display: flex;\n            align-items: center;\n            gap: var(--spacing-s);\n        }\n\n    ";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "schedules-page");

        // Display reads VisibleConfig, while DeleteNowAsync edits Draft. With zero schedules, only
        // the message (sequence 2) and the + button render, not the grid (sequence 3).
        if (UserConfigService.VisibleConfig.Schedules.Count == 0)
        {
            builder.AddMarkupContent(2, "<div class=\"schedules-page-empty-state\"><div class=\"schedules-page-empty-state-text\">No schedules yet. Tap + to add one.</div></div>");
        }
        else
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "schedules-page-grid");

            // Sequence numbers are fixed per source position and reused on every iteration. Each
            // iteration gets its own schedule variable, so the lambdas below capture the card they
            // were built for.
            foreach (var schedule in UserConfigService.VisibleConfig.Schedules)
            {
                RenderFragment headerActions = header =>
                {
                    header.OpenComponent<Button>(9);
                    header.AddComponentParameter(10, "Disabled", !UserConfigService.IsEditing);
                    header.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToDetail(schedule.Id)));
                    header.AddAttribute(12, "ChildContent", MarkupFragment(13, "✎"));
                    header.CloseComponent();
                    header.AddMarkupContent(14, "\n                        ");
                    header.OpenComponent<Button>(15);
                    header.AddComponentParameter(16, "Disabled", !UserConfigService.IsEditing);
                    header.AddComponentParameter(17, "Color", "danger");
                    header.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteAsync(schedule)));
                    header.AddAttribute(19, "ChildContent", MarkupFragment(20, "🗑"));
                    header.CloseComponent();
                };

                RenderFragment cardContent = content =>
                {
                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "schedules-page-card-content");
                    content.OpenComponent<Chip>(24);
                    content.AddComponentParameter(25, "Size", "small");
                    content.AddComponentParameter(26, "Active", true);
                    // The chip's content is a nested fragment with its own builder, so sequence 28
                    // sits inside it while 27 attaches it to the chip.
                    RenderFragment level = chip => chip.AddContent(28, schedule.Level);
                    content.AddAttribute(27, "ChildContent", level);
                    content.CloseComponent();
                    content.AddMarkupContent(29, "\n                            ");
                    content.OpenElement(30, "div");
                    content.AddAttribute(31, "class", "schedules-page-card-info");
                    content.AddContent(32, FormatDays(schedule.Days));
                    content.CloseElement();
                    content.AddMarkupContent(33, "\n                            ");
                    content.OpenElement(34, "div");
                    content.AddAttribute(35, "class", "schedules-page-card-info");
                    content.AddContent(36, FormatTimeRange(schedule));
                    content.CloseElement();
                    content.AddMarkupContent(37, "\n                            ");
                    content.OpenElement(38, "div");
                    content.AddAttribute(39, "class", "schedules-page-card-meta");
                    content.AddContent(40, "Applies to: ");
                    content.AddContent(41, schedule.AppliesTo);
                    content.CloseElement();
                    content.CloseElement();
                };

                RenderFragment footerActions = footer =>
                {
                    // Renders nothing unless this card is the pending one, which leaves the footer
                    // empty on every other card.
                    if (_pendingDeleteId == schedule.Id)
                    {
                        footer.OpenElement(43, "div");
                        footer.AddAttribute(44, "class", "schedules-page-card-confirm");
                        footer.OpenElement(45, "div");
                        footer.AddAttribute(46, "class", "schedules-page-card-confirm-text");
                        footer.AddContent(47, "Delete '");
                        footer.AddContent(48, schedule.Name);
                        footer.AddContent(49, "'?");
                        footer.CloseElement();
                        footer.AddMarkupContent(50, "\n                                ");
                        footer.OpenElement(51, "div");
                        footer.AddAttribute(52, "class", "schedules-page-card-confirm-actions");
                        footer.OpenComponent<Button>(53);
                        // Cancel only clears the pending id, so nothing is removed and the prompt
                        // disappears.
                        footer.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _pendingDeleteId = null; }));
                        footer.AddAttribute(55, "ChildContent", TextFragment(56, "Cancel"));
                        footer.CloseComponent();
                        footer.AddMarkupContent(57, "\n                                    ");
                        footer.OpenComponent<Button>(58);
                        footer.AddComponentParameter(59, "Color", "danger");
                        footer.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteNowAsync(schedule)));
                        footer.AddAttribute(61, "ChildContent", TextFragment(62, "Delete"));
                        footer.CloseComponent();
                        footer.CloseElement();
                        footer.CloseElement();
                    }
                };

                // The three fragments are passed to Card as parameters, so Card decides where the
                // header actions, body and footer appear.
                builder.OpenComponent<Card>(5);
                builder.AddComponentParameter(6, "Title", schedule.Name);
                builder.AddComponentParameter(7, "Variant", "interactive");
                builder.AddAttribute(8, "HeaderActions", headerActions);
                builder.AddAttribute(21, "ChildContent", cardContent);
                builder.AddAttribute(42, "FooterActions", footerActions);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // Rendered in both branches, so + is reachable even when the list is empty. Like the card
        // buttons, it is disabled outside edit mode.
        builder.OpenComponent<FloatingActionButton>(63);
        builder.AddComponentParameter(64, "Title", "Add Schedule");
        builder.AddComponentParameter(65, "Disabled", !UserConfigService.IsEditing);
        builder.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToDetail(null)));
        builder.AddAttribute(67, "ChildContent", TextFragment(68, "+"));
        builder.CloseComponent();
        builder.AddMarkupContent(69, "\n\n    ");
        builder.OpenComponent<Style>(70);
        builder.AddAttribute(71, "ChildContent", MarkupFragment(72, PageStyles));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Attaching before the awaited Refresh means an update raised while the refresh runs
        // reaches this page.
        UpdateOn(x => UserConfigService.OnConfigUpdated += x, x => UserConfigService.OnConfigUpdated -= x);

        await UserConfigService.Refresh();

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// TextFragment adds plain content, as used for the button labels. MarkupFragment below adds
    /// raw markup, as used for the emoji glyphs and the style sheet.
    /// </summary>
    private static RenderFragment TextFragment(int sequence, string text) => b => b.AddContent(sequence, text);

    private static RenderFragment MarkupFragment(int sequence, string markup) => b => b.AddMarkupContent(sequence, markup);

    /// <summary>
    /// A null id interpolates as an empty string, giving "/schedules/detail/" for a new schedule. A
    /// real id appends the Guid's default string form.
    /// </summary>
    private void GoToDetail(Guid? id)
    {
        NavigationManager.NavigateTo($"/schedules/detail/{id}");
    }

    /// <summary>
    /// Only records which card asks for confirmation and completes synchronously. The prompt
    /// appears on the next render of this component.
    /// </summary>
    private Task ConfirmDeleteAsync(Schedule schedule)
    {
        _pendingDeleteId = schedule.Id;
        return Task.CompletedTask;
    }

    /// <summary>
    /// None and AllDays are checked first so they read as words rather than a list of day names.
    /// </summary>
    private static string FormatDays(Day days)
    {
        if (days == Day.None) return "No days selected";
        if (days == Day.AllDays) return "Every day";

        var parts = new List<string>();
        // Walks the seven low bits one at a time and casts each single-bit value to Day. Every set
        // bit adds the first three characters of its flag name. For example, a value with bits 0
        // and 2 set gives those two names cut to three letters, joined as "Xxx, Yyy" with the
        // lowest bit first. Bits above bit 6 are never read.
        for (var i = 0; i < 7; i++)
        {
            var flag = (Day)(1 << i);
            if (days.HasFlag(flag))
                parts.Add(flag.ToString()[..3]);
        }

        return string.Join(", ", parts);
    }

    /// <summary>
    /// AllDay overrides the times. Otherwise both ends use the culture's short-time pattern "t", so
    /// one range may read "9:00 AM - 5:00 PM" or "09:00 - 17:00" depending on culture.
    /// </summary>
    private static string FormatTimeRange(Schedule s)
    {
        if (s.AllDay) return "All day";
        var start = s.Start.ToString("t");
        var end = s.End.ToString("t");
        return $"{start} - {end}";
    }

    private async Task DeleteNowAsync(Schedule schedule)
    {
        // Checks IsEditing again because edit mode may have ended between showing the prompt and
        // the click.
        if (!UserConfigService.IsEditing) return;

        // Removes by id from the service's Draft, so every entry with that id goes, and a schedule
        // that is already gone leaves the list unchanged.
        UserConfigService.Draft.Schedules.RemoveAll(s => s.Id == schedule.Id);
        _pendingDeleteId = null;

        // Re-renders through InvokeAsync so the updated list and the cleared prompt are drawn on
        // the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }
}
