// Stand-in for MAUI's app host: MauiApp and its builder made over ASP.NET Core, so that the
// services MauiProgram registers are the ones Blazor Server injects into the app's components.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp
    {
        internal MauiApp(WebApplication webApplication) => WebApplication = webApplication;

        /// <summary>The web host that serves the app's components to a browser.</summary>
        public WebApplication WebApplication { get; }

        public IServiceProvider Services => WebApplication.Services;

        public static MauiAppBuilder CreateBuilder() => new(WebApplication.CreateBuilder());
    }

    public sealed class MauiAppBuilder
    {
        private readonly WebApplicationBuilder _builder;

        internal MauiAppBuilder(WebApplicationBuilder builder)
        {
            _builder = builder;
            // The app's stylesheet and Blazor's script come from the build's static web assets,
            // as a BlazorWebView serves them from the app package.
            _builder.WebHost.UseStaticWebAssets();
        }

        public IServiceCollection Services => _builder.Services;

        public MauiApp Build() => new(_builder.Build());
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>Razor components with interactive server rendering do the BlazorWebView's part.</summary>
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.AddRazorComponents().AddInteractiveServerComponents();
            return services;
        }
    }
}
