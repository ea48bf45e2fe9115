/*
 * Registers a DbContext type for PostgreSQL, taking the connection string from configuration;
 * AddPostgres delegates to UsePostgres so both paths get the same Npgsql and naming setup.
 */
using Confi;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace Persic;

public static class RegistrationExtensions {
    public static IServiceCollection AddPostgres<TDbContext>
        (this IServiceCollection services,
         string                  configurationPath = "ConnectionStrings:Postgres",
         Action<NpgsqlDbContextOptionsBuilder> configure = null)
        where TDbContext : DbContext {
        
        services.AddDbContext<TDbContext>((sp, options) => {
            // The lookup sits inside the options callback, so the connection string is read when a
            // context's options are built, not when AddPostgres runs.
            options.UsePostgres(sp.GetRequiredService<IConfiguration>().GetRequiredValue(configurationPath), configure);
        }, ServiceLifetime.Scoped);
        return services;
    }
    
    public static DbContextOptionsBuilder UsePostgres(this DbContextOptionsBuilder options, string connectionString, Action<NpgsqlDbContextOptionsBuilder> configure = null) {
        // Snake-case naming maps entity and property names to lower_snake_case tables and columns.
        return options.UseNpgsql(connectionString, configure).UseSnakeCaseNamingConvention();
    }
}
