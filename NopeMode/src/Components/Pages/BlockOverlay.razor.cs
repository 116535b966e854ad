/*
 * Renders a fixed page at /BlockOverlay with a heading, a block message naming an end time and a
 * schedule, and a button that has no click handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NopeMode.Components.Pages;

[Route("/BlockOverlay")]
public class BlockOverlay : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>BlockOverlay</h3>\n\n");
        builder.AddMarkupContent(1, "<p>Blocked until 18:00 by schedule \"schedule name\"</p>\n\n");
        builder.AddMarkupContent(2, "<button>\n    Go to NopeMode app\n</button>");
    }
}
