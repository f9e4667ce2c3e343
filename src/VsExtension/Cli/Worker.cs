/*
 * Hosted service that, at startup, creates the app data folder if needed, then drops and recreates
 * the database behind the registered DbContext, so each run starts with an empty store. Stopping
 * does nothing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace SelvaVex.VsExtension.Cli;

public class Worker : IHostedService
{
    private readonly IServiceProvider _serviceProvider;

    public Worker(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        //setup db
        if (!Directory.Exists(App.AppDataDir))
        {
            Directory.CreateDirectory(App.AppDataDir);
        }

        // The DbContext is resolved from its own scope, which is disposed when StartAsync returns.
        using var scope = _serviceProvider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DbContext>();
        await context.Database.EnsureDeletedAsync(cancellationToken);
        await context.Database.EnsureCreatedAsync(cancellationToken);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
