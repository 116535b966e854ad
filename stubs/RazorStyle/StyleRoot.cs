// Stand-in for the RazorStyle package's StyleRoot, the place a layout puts once for the styles.
// Each Style here writes its own <style> element, so there is nothing to gather and it renders
// nothing.
using Microsoft.AspNetCore.Components;

namespace RazorStyle;

public class StyleRoot : ComponentBase
{
}
