/*
 * Configures log4net from an embedded XML template and routes both the framework's logger factory
 * and Microsoft.Extensions.Logging through it. UseLog4NetLogging must run exactly once, before
 * LoggerFactory is read. It fills the template placeholders, loads the result into log4net,
 * optionally adds a colored console appender, registers the logging services, and replaces the
 * host's logging providers. ConnectUnhandledExceptionLogger runs on the built service provider and
 * sends unhandled exceptions to the registered UnhandledExceptionLogger.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.Logging;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ILoggerFactory = Lordatec.Framework.Common.Logging.ILoggerFactory;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

public static class LoggingExtensions
{
    /// <summary>
    /// With the 1MB file cap in the template, one app keeps at most the live file plus 10 backups,
    /// about 11MB.
    /// </summary>
    private const int MaxSizeRollbacks = 10;

    /// <summary>
    /// The $$…$$ tokens are replaced in GetLog4NetConfig; the threadid converter is referenced by
    /// its assembly-qualified type name so log4net can load it.
    /// </summary>
    private static readonly string LoggingConfig =
        @"<?xml version=""1.0""?>
<log4net debug=""false"">
    <appender name=""RollingLogFileAppenderLocal"" type=""log4net.Appender.RollingFileAppender"">
      <file value=""$$GENERAL_DATA_PATH$$/DiagnosticLogs/$$APP_NAME$$.log"" />
      <appendToFile value=""true"" />
      <rollingStyle value=""Size"" />
      <maxSizeRollBackups value=""$$MAX_SIZE_ROLLBACKS$$"" />
      <maximumFileSize value=""1MB"" />
      <layout type=""log4net.Layout.PatternLayout"">
        <converter>
          <name value=""threadid"" />
          <type value=""" + typeof(ThreadIdPatternConverter).GetFullNameWithAssemblyName() + @""" />
        </converter>
        <conversionPattern value=""%d %property{ApplicationName} %property{pid} %property{log4net:HostName} [%threadid] %-5p %c %m%n"" />
      </layout>$$LOCKING$$
    </appender>
    <root>
      <level value=""DEBUG"" />
      <appender-ref ref=""RollingLogFileAppenderLocal"" />
    </root>
  </log4net>";

    private static Log4NetLoggerFactory? _loggerFactory;
    /// <summary>
    /// Throws until UseLog4NetLogging has set the factory.
    /// </summary>
    public static ILoggerFactory LoggerFactory => _loggerFactory ?? throw new InvalidOperationException("Logging was not configured");

    public static IHostApplicationBuilder UseLog4NetLogging(
        this IHostApplicationBuilder builder,
        string dataRoot, string appName, bool minimalLocking = false)
    {
        // Later calls fail here, so the static factory and log4net are configured once.
        Check.State(_loggerFactory == null, "Must not configure logging multiple times");
        _loggerFactory = new Log4NetLoggerFactory();

        Directory.CreateDirectory(dataRoot);
        // Read by %property{pid} and %property{ApplicationName} in the file pattern, so they are
        // set before the configuration is loaded.
        GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;
        GlobalContext.Properties["ApplicationName"] = appName;

        using var log4NetConfig = GetLog4NetConfig(dataRoot, appName, minimalLocking);
        // Configures the repository of the assembly that called UseLog4NetLogging.
        XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetCallingAssembly()), log4NetConfig);

        // Reads LordatecLogging:ConsoleEnabled; a missing key yields false, so no console output.
        if (builder.Configuration.GetSection("LordatecLogging").GetValue<bool>("ConsoleEnabled"))
            AddColoredConsoleAppender();

        // Gives code outside dependency injection the same factory through a static delegate.
        Lordatec.Framework.Common.Logging.LoggerFactory.Log4 = _loggerFactory.Create;
        builder.Services.AddSingleton<ILoggerFactory>(_ => _loggerFactory);
        // Open generic registration: any ILogger<T> resolves to Log4NetLogger<T>.
        builder.Services.AddSingleton(typeof(ILogger<>), typeof(Log4NetLogger<>));
        builder.Services.AddSingleton<UnhandledExceptionLogger>();
        return RedirectMicrosoftLoggingToLordatecLogging(builder);
    }

    public static IServiceProvider ConnectUnhandledExceptionLogger(this IServiceProvider serviceProvider)
    {
        // The logger is resolved from the provider each time an exception arrives, not when the
        // handler is installed.
        TaskExtension.InstallUnhandledExceptionHandler(e => serviceProvider.GetRequiredService<UnhandledExceptionLogger>().OnUnhandledException(e));
        return serviceProvider;
    }

    private static IHostApplicationBuilder RedirectMicrosoftLoggingToLordatecLogging(
        this IHostApplicationBuilder builder)
    {
        // Removes the host's default providers, so Microsoft log messages reach only the Lordatec
        // provider and then log4net.
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<Microsoft.Extensions.Logging.ILoggerProvider>(x => new LordatecLoggerProvider(x.GetRequiredService<ILoggerFactory>()));
        return builder;
    }

    /// <summary>
    /// For example, root "data" and app "Agent" give the log file "data/DiagnosticLogs/Agent.log".
    /// MinimalLock opens the file only for each write so several processes can share it; an empty
    /// string keeps log4net's default exclusive lock.
    /// </summary>
    private static Stream GetLog4NetConfig(string pathToGeneralDataRoot, string appName, bool minimalLocking) =>
        new MemoryStream(Encoding.UTF8.GetBytes(LoggingConfig
            .Replace("$$GENERAL_DATA_PATH$$", pathToGeneralDataRoot)
            .Replace("$$APP_NAME$$", appName)
            .Replace("$$MAX_SIZE_ROLLBACKS$$", $"{MaxSizeRollbacks}")
            .Replace("$$LOCKING$$",
                minimalLocking
                    ? @"<lockingModel type=""log4net.Appender.FileAppender+MinimalLock"" />"
                    : string.Empty)
        ));
    
    private static void AddColoredConsoleAppender()
    {
        // Adds to the root logger, so every logger's events reach the console too, filtered by the
        // root level of DEBUG.
        Logger rootLog4netLogger = ((Hierarchy)LogManager.GetRepository()).Root;
        var layout = new PatternLayout
        {
            ConversionPattern = "%d{HH:mm:ss,fff} %-5p [%threadid] %c%n\t%m%n"
        };
        layout.AddConverter("threadid", typeof(ThreadIdPatternConverter));
        // log4net layouts and appenders take effect only after ActivateOptions, once their
        // properties are set.
        layout.ActivateOptions();
        var consoleAppender = new ManagedColoredConsoleAppender
        {
            Layout = layout
        };
        consoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors
        {
            Level = Level.Error,
            ForeColor = ConsoleColor.Red
        });
        consoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors
        {
            Level = Level.Warn,
            ForeColor = ConsoleColor.Yellow
        });
        consoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors
        {
            Level = Level.Info,
            ForeColor = ConsoleColor.White
        });
        consoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors
        {
            Level = Level.Debug,
            ForeColor = ConsoleColor.DarkGray
        });
        consoleAppender.ActivateOptions();

        rootLog4netLogger.AddAppender(consoleAppender);
    }
}
