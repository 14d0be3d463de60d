/*
 * Registers the console logger provider with the logging builder and binds its config type from
 * the logging configuration for that provider. The overload taking a delegate also applies options
 * set in code on top of the bound values.
 */
using System;
using RalroTia.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;
using System.Diagnostics.CodeAnalysis;


namespace RalroTia.Logging
{
    public static class HcsConsoleLoggerExtensions
    {
        [UnconditionalSuppressMessage("Trimming", "IL2026:RequiresUnreferencedCode",
            Justification = "HcsConsoleLoggerConfig members required for configuration binding are explicitly preserved.")]
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicProperties, typeof(HcsConsoleLoggerConfig))]
        public static ILoggingBuilder AddHcsConsoleLogger(this ILoggingBuilder builder)
        {
            builder.AddConfiguration();
            // TryAddEnumerable keeps the provider registered once even if this method is called
            // repeatedly.
            builder.Services.TryAddEnumerable(ServiceDescriptor
                .Singleton<ILoggerProvider, HcsConsoleLoggerProvider>());
            LoggerProviderOptions.RegisterProviderOptions<HcsConsoleLoggerConfig, HcsConsoleLoggerProvider>(builder.Services);
            return builder;
        }

        public static ILoggingBuilder AddHcsConsoleLogger(this ILoggingBuilder builder,
            Action<HcsConsoleLoggerConfig> configure)
        {
            // Calling the base overload first ensures the provider and options binding exist
            // before the delegate is added through Configure.
            builder.AddHcsConsoleLogger();
            builder.Services.Configure(configure);
            return builder;
        }
    }
}
