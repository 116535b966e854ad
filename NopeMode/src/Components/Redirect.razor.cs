/*
 * On initialization, navigates to To, replacing the current history entry instead of pushing a new
 * one.
 */
using Microsoft.AspNetCore.Components;

namespace NopeMode.Components;

public class Redirect : ComponentBase
{
    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Parameter]
    public string To { get; set; } = "/";

    protected override void OnInitialized()
    {
        Nav.NavigateTo(To, forceLoad: false, replace: true);
    }
}
