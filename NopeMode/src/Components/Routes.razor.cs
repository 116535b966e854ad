/*
 * Builds the app's routing tree in code. A Router over the assembly that holds MauiProgram sits
 * inside CascadingAuthenticationState, and each matched page renders through AuthorizeRouteView
 * with MainLayout as its default layout. While authorization is pending, the page area shows a
 * loading message. A user who fails authorization gets a Redirect to /login instead of the page.
 * After each navigation, FocusOnNavigate moves focus to the first h1, and the style block for the
 * loading message is emitted beside the tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using NopeMode.Services;
using RazorStyle;

namespace NopeMode.Components;

public class Routes : ComponentBase
{
    private const string LoadingMarkup = "<div class=\"routes-loading\">\n    Loading...\n</div>";

    private const string Styles = """
        .routes-loading {
            padding: 16px;
            text-align: center;
            color: #666;
        }
        """;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private AuthService Auth { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The cascading auth state must wrap the router, since AuthorizeRouteView reads the
        // authentication state it supplies.
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderRouter);
        builder.CloseComponent();

        builder.AddMarkupContent(17, "\n\n");

        builder.OpenComponent<RazorStyle.Style>(18);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(styleBuilder => styleBuilder.AddMarkupContent(20, Styles)));
        builder.CloseComponent();
    }

    private static void RenderRouter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(2);
        builder.AddAttribute(3, "AppAssembly", typeof(MauiProgram).Assembly);
        builder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder => RenderFound(foundBuilder, routeData)));
        builder.CloseComponent();
    }

    private static void RenderFound(RenderTreeBuilder builder, RouteData routeData)
    {
        builder.OpenComponent<AuthorizeRouteView>(5);
        builder.AddAttribute(6, "RouteData", routeData);
        builder.AddAttribute(7, "DefaultLayout", typeof(Layout.MainLayout));
        // The Authorizing and NotAuthorized fragments replace the page only while its check is
        // pending or after it has failed.
        builder.AddAttribute(8, "Authorizing", (RenderFragment)(loadingBuilder => loadingBuilder.AddMarkupContent(9, LoadingMarkup)));
        builder.AddAttribute(10, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => redirectBuilder =>
        {
            redirectBuilder.OpenComponent<Redirect>(11);
            redirectBuilder.AddAttribute(12, "To", "/login");
            redirectBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(13, "\n            ");

        builder.OpenComponent<FocusOnNavigate>(14);
        builder.AddAttribute(15, "RouteData", routeData);
        builder.AddAttribute(16, "Selector", "h1");
        builder.CloseComponent();
    }
}
