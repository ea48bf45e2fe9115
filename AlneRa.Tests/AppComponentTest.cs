using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace AlneRa.Tests;

/// <summary>
/// bUnit context whose services fall back to a scope of the real, started site (SiteFactory): the
/// components run against the program's own providers and PostgreSQL. MudBlazor's providers
/// (dialogs, popovers, snackbars) are rendered by <see cref="RenderWithProviders{T}"/>.
/// </summary>
public abstract class AppComponentTest : BunitContext, IClassFixture<SiteFactory>, IAsyncLifetime
{
    // The renders wait on PostgreSQL while the other test classes run beside them.
    static AppComponentTest() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    protected SiteFactory Site { get; }
    protected IServiceScope Scope { get; }

    protected AppComponentTest(SiteFactory site)
    {
        Site = site;
        Scope = site.Services.CreateScope();
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddFallbackServiceProvider(Scope.ServiceProvider);
    }

    /// <summary>Renders MudBlazor's popover and dialog providers, then the component.</summary>
    protected IRenderedComponent<T> RenderWithProviders<T>(Action<ComponentParameterCollectionBuilder<T>>? parameters = null)
        where T : Microsoft.AspNetCore.Components.IComponent
    {
        Render<MudPopoverProvider>();
        Render<MudDialogProvider>();
        return Render(parameters ?? (_ => { }));
    }

    protected T Get<T>() where T : notnull => Scope.ServiceProvider.GetRequiredService<T>();

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services dispose only asynchronously, so the context is disposed here.
    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        Scope.Dispose();
    }

    protected override void Dispose(bool disposing)
    {
    }
}
