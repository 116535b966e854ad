// Stand-in for the RazorStyle package, which no registry here serves: a component whose
// ChildContent is CSS. It writes that CSS into a <style> element where it stands, so it applies to
// the page.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RazorStyle;

public class Style : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "style");
        builder.AddContent(1, ChildContent);
        builder.CloseElement();
    }
}
