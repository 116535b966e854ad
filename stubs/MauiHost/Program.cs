// The host's part, which MAUI's BlazorWebView does on Android: runs the app's MauiProgram and
// serves its Routes to a browser over Blazor Server. Every app URL loads HostPage, and Routes
// routes it in the circuit.
using Microsoft.AspNetCore.Http.HttpResults;
using NopeMode.MauiHost;

var app = NopeMode.MauiProgram.CreateMauiApp().WebApplication;

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<HostPage>().AddInteractiveServerRenderMode();
app.MapFallback(() => new RazorComponentResult<HostPage>());

app.Run();
