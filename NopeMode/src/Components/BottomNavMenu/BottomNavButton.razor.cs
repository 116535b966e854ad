/*
 * Navigation button that styles itself as active or inactive from the current URI, re-rendering on
 * every location change and unsubscribing when disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;

namespace NopeMode.Components.BottomNavMenu;

public partial class BottomNavButton : ComponentBase, IDisposable
{
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Parameter]
    public string Page { get; set; } = null!;

    [Parameter]
    public bool IsDefault { get; set; } = false;

    [Parameter]
    public string Icon { get; set; } = null!;

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    protected override void OnInitialized()
    {
        Navigation.LocationChanged += NavigationOnLocationChanged;
    }

    private void NavigationOnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        // NavigationManager outlives this button, so the handler must be removed or it would keep
        // calling StateHasChanged on a disposed component.
        Navigation.LocationChanged -= NavigationOnLocationChanged;
    }

    private bool IsActive => Navigation.Uri.Contains(Page) || IsDefault && Navigation.ToBaseRelativePath(Navigation.Uri).TrimStart('/').Length == 0;
    
    private string Classes 
    {
        get
        {
            if (!IsActive)
            {
                return "bottom-nav-button-inactive";   
            }
            else 
            {   
                return "bottom-nav-button-active";
            }
        }
    }
}
