/*
 * Layout component with an injected NavigationManager; its initialization override runs no logic.
 */
using Microsoft.AspNetCore.Components;

namespace NopeMode.Components.Layout;

public partial class MainLayout : LayoutComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    protected override void OnInitialized()
    {
    }
}
