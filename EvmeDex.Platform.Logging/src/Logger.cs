using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using EvmeDex.Platform.Logging.Telemetry;
using Microsoft.ApplicationInsights.Extensibility;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;

namespace EvmeDex.Platform.Logging
{
    /// <summary>
    /// Single process-wide logger. Every instance method writes through the static
    /// Serilog.Log.Logger, so whichever Initialize* method ran last decides where output goes.
    /// </summary>
    public sealed class Logger : IHDLogger
    {
        /// <summary>
        /// The name of the Core Assembly Service for which we are logging.  This is
        ///  set to a default value and overridden by the caller.
        /// </summary>
        private const string DefaultCasName = "CoreAssemblyService";
        
        /// <summary>
        /// All of the subsystem names. These values will appear as a property named "SubSystem" with the value of one of these values.  The properties can
        /// then be used in the {Properties} message parameter of the output template to redirect the message to a particular named sink (i.e. logging destination/file).
        /// Ex. Format="{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level}] [{Properties:j}] {Message}{NewLine}{Exception}". This would then be added to the Serilog.WriteTo
        /// Configuration Subsection in the appsettings:
        /// <![CDATA[
        /// {
        ///    "Name": "Logger",
        ///    "Args": {
        ///        "configure": [
        ///            {
        ///                "Name": "AtLevel",
        ///                "Args": {
        ///                    "configure": [
        ///                        {
        ///                            "Name": "Console"
        ///                        }
        ///                    ]
        ///                }
        ///            },
        ///            {
        ///                "Name": "Conditional",
        ///                "Args": {
        ///                    "condition": "log => log.Properties.ContainsKey(\"SubSystem\")"
        ///                }
        ///            },
        ///            {
        ///                "Name": "Map",
        ///                "Args": {
        ///                    "withPropertyNamed": "SubSystem",
        ///                    "configure": [
        ///                        {
        ///                            "Name": "AtLevel",
        ///                            "Args": {
        ///                                "configure": [
        ///                                    {
        ///                                        "Name": "File",
        ///                                        "Args": {
        ///                                            "pathTemplate": "$(EVMEDEXDATA)/Logs/{$SubSystem}-{Date}.txt",
        ///                                        }
        ///                                    }
        ///                                ]
        ///                            }
        ///                        }
        ///                    ]
        ///                }
        ///            }
        ///        ]
        ///    }
        /// }
        /// ]]>
        /// </summary>
        private static readonly string[] s_subSystemNames =
        {
            "Author Process",
            "Word Process",
            "Composer Process",
            "Automator Process",
            "Workspace Services",
            "Component Studio",
            "Components",
            "Form Processor",
            "Parsing",
            "IPC",
            "Field Editor",
            "Template Packaging",
            "Template Editing",
            "Component Database",
            "Document Assembly",
            "Post Document Assembly",
            "Interview Service",
            "Assembly Service",
            "Converter",
            "Language",
            "Answers",
            "A11y PostProcessor",
            "Unit Testing",
            "Test Browser",
            "Metrics"
        };
        
        public void Format(string format)
        {
            // The format string is logged unmasked. Only values passed through MaskData are
            // hidden.
            Verbose(SubSystem.Answers, "Format value with format {format}", format);
        }
        
        /// <summary>
        /// Normally an AppDomain can be unloaded due to the VS Test Explorer trying to enumerate data (such as the Nunit test cases) 
        /// from the implementation at the same time that the principle unit tests are running. For this reason a multi-threaded,
        /// unit test implementation will quickly crash if a single test is run.
        /// How this class works is that it takes a snapshot of the AppDomain at first call and create a static copy of the logger
        /// in an attempt to cache the logger so that it is available during the AppDomainUnload event
        /// </summary>
        private static readonly Logger s_instance = new Logger();

        /// <summary>
        /// This must stay below s_instance. Static field initializers run in textual order, so
        /// moving it above would hand LogTelemetrySink a null logger. SetTelemetry can replace it
        /// later.
        /// </summary>
        private static ITelemetrySink s_telemetrySink = new LogTelemetrySink(s_instance);

        #region IHDLogger implementation

        public void AutomatorProcessStarted()
        {
            Info(SubSystem.AutomatorProcess, "Automator process started");
        }

        public void AutomatorProcessExited()
        {
            Info(SubSystem.AutomatorProcess, "Automator process exited");
        }

        public void FormWindowCreated()
        {
            Info(SubSystem.AutomatorProcess, "Form window created");
        }

        public void FormWindowDestroyed()
        {
            Info(SubSystem.AutomatorProcess, "Form window destroyed");
        }

        public void ComponentStudioWindowCreated()
        {
            Info(SubSystem.ComponentStudio, "Component Studio window created");
        }

        public void ComponentStudioWindowDestroyed()
        {
            Info(SubSystem.ComponentStudio, "Component Studio window destroyed");
        }

        #endregion IHDLogger implementation        
        /// <summary>
        ///  The gets the singleton instance of the HD logger.
        /// </summary>
        public static IHDLogger Log { get { return s_instance; } }

        /// <summary>
        ///  This function is called during Startup to set up the default Serilog logging infrastructure.
        ///  This function should be called if the appsettings not specified.
        /// </summary>
        /// <param name="logfilepath">This value can be set to a relative file system location (relative
        ///  to the current project), a fully qualified path (i.e. begins with a drive designator such as "D:"), or
        ///  a UNC path (i.e. "\\machinename\sharename\folders\logfile.txt").
        /// </param>
        /// <param name="casName">The name of the Core assembly service for which we are
        ///  recording logging information.  This can be overriden by the caller.
        /// </param>
        /// <param name="minLevel"> Used to set the logging level. Levels included are Debug, Error, Fatal, Information, Verbose, and Warning </param>
        public static void InitializeLoggingWithFilePath(string logfilepath, string casName = null, string minLevel = "Information")
        {
            // A blank path falls back to a path relative to the process's current directory, not
            // the install directory.
            if (string.IsNullOrWhiteSpace(logfilepath))
                logfilepath = "logs\\Author {Date}.txt";
            // This repeats the default that GetDefaultLoggerConfiguration applies, so casName is
            // already set when it gets there.
            if (string.IsNullOrEmpty(casName))
                casName = DefaultCasName;

            var logger = GetDefaultLoggerConfiguration(minLogLevel: minLevel, casName: casName);

#pragma warning disable Serilog003 // Explicitly set the second argument of 'File' to either true or false. https://github.com/serilog/serilog-analyzers/blob/master/SerilogAnalyzer.md#serilog003
            // LogEventLevel.Verbose here means the sink itself filters nothing; only the logger's
            // minimum level decides what is written. 1073741824 bytes is 1024 × 1024 × 1024, which
            // is 1 GiB. shared: true lets several processes append to the same file.
            logger.WriteTo.File(logfilepath, LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level}] {Properties:j} {Message}{NewLine}{Exception}", fileSizeLimitBytes: 1073741824L, shared: true);
#pragma warning restore Serilog003 // Explicitly set the second argument of 'File' to either true or false.
 
            // This replaces the global logger. Events buffered in the previous logger are not
            // flushed here.
            Serilog.Log.Logger = logger.CreateLogger();
        }

        /// <summary>
        /// This method calls GetDefaultLoggerConfiguration in order to create the logger from the AppSettings.json file. Logging is set to default paths in this method.
        /// </summary>
        public static void InitializeLoggingFromAppSettings(string baseDirectory, string casName = null, string minLevel = "Information")
        {
            // Set this before the configuration is built, because app settings entries can refer
            // to $(BASEDIR) when ReadFrom.AppSettings runs.
            Environment.SetEnvironmentVariable("BASEDIR", baseDirectory);
            Serilog.Log.Logger = GetDefaultLoggerConfiguration(minLevel, casName).CreateLogger();
            // Log here is this class's singleton, not Serilog.Log. The message is tagged with the
            // AssemblyService subsystem and goes to the logger that was just installed.
            Log.Debug(SubSystem.AssemblyService, "Initialized logging from Core using App Settings");
        }

        /// <summary>
        /// This method calls GetDefaultLoggerConfiguration in order to create the logger directing logs to Application Insights. This requires an Application Insights Connection string.
        /// </summary>
        /// <param name="baseDirectory">Directory located at the Output Directory of the program (bin\Debug). This is also set in the initialize logging.</param>
        /// <param name="applicationInsightsConnectionString">Application Insights Connection String. Assists with linking the configuration to the Application Insights resource ex: "InstrumentationKey=xxxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxx;IngestionEndpoint=https://xxxxx.in.applicationinsights.azure.com/;LiveEndpoint=https://xxxxx.livediagnostics.monitor.azure.com/"</param>
        public static void InitializeLoggingWithApplicationInsights(string baseDirectory, string applicationInsightsConnectionString, string casName = null, string minLevel = "Information")
        {
            // Must be set before GetDefaultLoggerConfiguration reads app settings that may refer
            // to $(BASEDIR).
            Environment.SetEnvironmentVariable("BASEDIR", baseDirectory);
            // The connection string is passed straight through without any check. The Application
            // Insights sink added below sends every event through this configuration.
            TelemetryConfiguration config = new TelemetryConfiguration()
            {
                ConnectionString = applicationInsightsConnectionString
            };
            var logger = GetDefaultLoggerConfiguration(minLevel, casName);
            // TelemetryConverter.Events sends each log event to Application Insights as a custom
            // event, not as a trace.
            logger.WriteTo.ApplicationInsights(config, Serilog.TelemetryConverter.Events);
            // This enricher is added after the sink but before CreateLogger, so it still applies
            // to every event.
            logger.Enrich.With<Serilog.Enrichers.EnvironmentNameEnricher>();
            Serilog.Log.Logger = logger.CreateLogger();
            Log.Debug(SubSystem.AssemblyService, "Initialized logging from Core to Application Insights.");
        }

        /// <summary>
        /// Creates a logging pipeline with the given minimum log level. Typical Serilog logger creation calls for a logging sink such as logging to a console or a text file. Not passing a value for logLevel sets it
        /// to "Debug". This function allows for dynamic logging that can be changed during runtime.
        /// </summary>
        public static void InitializeLogging(string logLevel = null, string casName = null)
        {
            //Sets $(BASEDIR) in appsettings.json to the base directory location. This is the install location of the program.
            Environment.SetEnvironmentVariable("BASEDIR", AppDomain.CurrentDomain.BaseDirectory);

            // GetFolderPath can return an empty string when the folder is not available. In that
            // case EVMEDEXDATA is left as it was rather than set to a relative path.
            string hdData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);  //Gets path to the Roaming directory in your Application Data section.
            if (!string.IsNullOrWhiteSpace(hdData))
                Environment.SetEnvironmentVariable("EVMEDEXDATA", Path.Combine(hdData, "EvmeDex", "Author"));

            // A null level means Debug here, not the Information default used by the other
            // initializers. Non-null strings go through LogLevelMapper.
            var minLogLevel = logLevel == null ? new LoggingLevelSwitch(LogEventLevel.Debug) : new LoggingLevelSwitch(LogLevelMapper.ConvertLevel(logLevel));
            // No minLogLevel is passed, so GetDefaultLoggerConfiguration first sets the minimum to
            // Information. The ControlledBy call below then takes its place.
            var logger = GetDefaultLoggerConfiguration(casName: casName);
            // This must come after GetDefaultLoggerConfiguration because the last minimum-level
            // call on a LoggerConfiguration wins.
            logger.MinimumLevel.ControlledBy(minLogLevel);
            Serilog.Log.Logger = logger.CreateLogger();
        }

        /// <summary>
        ///  Sets the Telemetry sink
        /// </summary>
        /// <param name="telemetrySink">Telemetry sink</param>
        public static void SetTelemetry(ITelemetrySink telemetrySink)
        {
            // Passing null turns off Event and Metric, since both use a null-conditional call.
            // StartTimedEvent still receives the null value.
            s_telemetrySink = telemetrySink;
        }

        /// <summary>
        ///  Closes and flushes the logger, if any, associated with the calling assembly.
        /// </summary>
        public static void CloseLogger()
        {
            // Call this before the process exits, or buffered file and Application Insights events
            // may be lost. Logging after this call goes to Serilog's silent default logger until
            // an Initialize* method runs again.
            Serilog.Log.CloseAndFlush();
        }

        /// <summary>
        /// Writes a verbose message to the logger associated with the given subsystem.
        ///  This is the most verbose level of logging, and may prove useful in tracing
        ///  through method calls.
        /// </summary>
        /// <param name="subSystem">A name of the subsystem that provides context about where this
        ///  log message came from.  This may or may not connote the calling class's name.
        /// </param>
        /// <param name="fmt">The format specifier of the log message.  This format specification may include
        ///  indexed placeholders into a collection of objects passed in as "args".  Index
        ///  placeholders are indicated by "{0}", "{1}", and so on, where the numbers specify
        ///  the object in the "args array which should be substituted at that location in
        ///  the log message when the logger processes it.
        /// </param>
        /// <param name="args">The arguments to be substituted at the specified locations
        ///  in the format specifier, "fmt".
        /// </param>
        public void Verbose(SubSystem subSystem, string fmt, params object[] args)
        {
            // The array is indexed by the SubSystem enum's integer value, so the entries must stay
            // in the same order as the enum members. An enum value past the last entry throws
            // IndexOutOfRangeException before anything is logged.
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Verbose(fmt, args);
            }
        }

        /// <summary>
        /// Writes a debug message to the logger associated with the given subsystem..
        /// </summary>
        /// <param name="subSystem">A name of the subsystem that provides context about where this
        ///  log message came from.  This may or may not connote the calling class's name.
        /// </param>
        /// <param name="fmt">The format specifier of the log message.  This format specification may include
        ///  indexed placeholders into a collection of objects passed in as "args".  Index
        ///  placeholders are indicated by "{0}", "{1}", and so on, where the numbers specify
        ///  the object in the "args array which should be substituted at that location in
        ///  the log message when the logger processes it.
        /// </param>
        /// <param name="args">The arguments to be substituted at the specified locations
        ///  in the format specifier, "fmt".
        /// </param>
        public void Debug(SubSystem subSystem, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Debug(fmt, args);
            }
        }

        public void Debug(SubSystem subSystem, Exception ex, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Debug(ex, fmt, args);
            }
        }

        /// <summary>
        /// Writes an informational message from a logger specific to a subsystem.
        /// </summary>
        /// <param name="subSystem">A name of the subsystem that provides context about where this
        ///  log message came from.  This may or may not connote the calling class's name.
        /// </param>
        /// <param name="fmt">The format specifier of the log message.  This format specification may include
        ///  indexed placeholders into a collection of objects passed in as "args".  Index
        ///  placeholders are indicated by "{0}", "{1}", and so on, where the numbers specify
        ///  the object in the "args array which should be substituted at that location in
        ///  the log message when the logger processes it.
        /// </param>
        /// <param name="args">The arguments to be substituted at the specified locations
        ///  in the format specifier, "fmt".
        /// </param>
        public void Info(SubSystem subSystem, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Information(fmt, args);
            }
        }

        public void Info(SubSystem subSystem, Exception ex, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                // The exception is attached only when Debug is enabled. At higher levels only the
                // message is written, and the exception and its details are dropped.
                if (Serilog.Log.IsEnabled(LogEventLevel.Debug))
                {
                    Serilog.Log.Information(ex, fmt, args);
                }
                else
                {
                    // Avoid expensive ToString() on exception unless the log were actually being report
                    // at debug level.
                    Serilog.Log.Information(fmt, args);
                }
            }
        }

        /// <summary>
        /// Writes a warning message from a logger specific to a subsystem.
        /// </summary>
        /// <param name="subSystem">A name of the subsystem that provides context about where this
        ///  log message came from.  This may or may not connote the calling class's name.
        /// </param>
        /// <param name="fmt">The format specifier of the log message.  This format specification may include
        ///  indexed placeholders into a collection of objects passed in as "args".  Index
        ///  placeholders are indicated by "{0}", "{1}", and so on, where the numbers specify
        ///  the object in the "args array which should be substituted at that location in
        ///  the log message when the logger processes it.
        /// </param>
        /// <param name="args">The arguments to be substituted at the specified locations
        ///  in the format specifier, "fmt".
        /// </param>
        public void Warning(SubSystem subSystem, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Warning(fmt, args);
            }
        }

        public void Warning(SubSystem subSystem, Exception ex, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Warning(ex, fmt, args);
            }
        }

        /// <summary>
        /// Writes an error message from a logger specific to a subsystem.
        /// </summary>
        /// <param name="subSystem">A name of the subsystem that provides context about where this
        ///  log message came from.  This may or may not connote the calling class's name.
        /// </param>
        /// <param name="fmt">The format specifier of the log message.  This format specification may include
        ///  indexed placeholders into a collection of objects passed in as "args".  Index
        ///  placeholders are indicated by "{0}", "{1}", and so on, where the numbers specify
        ///  the object in the "args array which should be substituted at that location in
        ///  the log message when the logger processes it.
        /// </param>
        /// <param name="args">The arguments to be substituted at the specified locations
        ///  in the format specifier, "fmt".
        /// </param>
        public void Error(SubSystem subSystem, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Error(fmt, args);
            }
        }

        /// <summary>
        /// Writes an error message from a logger specific to a subsystem.
        /// </summary>
        /// <param name="subSystem">A name of the subsystem that provides context about where this
        ///  log message came from.  This may or may not connote the calling class's name.
        /// </param>
        /// <param name="ex">The exception to log.
        /// </param>
        /// <param name="fmt">The format specifier of the log message.  This format specification may include
        ///  indexed placeholders into a collection of objects passed in as "args".  Index
        ///  placeholders are indicated by "{0}", "{1}", and so on, where the numbers specify
        ///  the object in the "args array which should be substituted at that location in
        ///  the log message when the logger processes it.
        /// </param>
        /// <param name="args">The arguments to be substituted at the specified locations
        ///  in the format specifier, "fmt".
        /// </param>
        public void Error(SubSystem subSystem, Exception ex, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Error(ex, fmt, args);
            }
        }

        /// <summary>
        /// Writes a fatal message from a logger specific to a subsystem.
        /// </summary>
        /// <param name="subSystem">A name of the subsystem that provides context about where this
        ///  log message came from.  This may or may not connote the calling class's name.
        /// </param>
        /// <param name="fmt">The format specifier of the log message.  This format specification may include
        ///  indexed placeholders into a collection of objects passed in as "args".  Index
        ///  placeholders are indicated by "{0}", "{1}", and so on, where the numbers specify
        ///  the object in the "args array which should be substituted at that location in
        ///  the log message when the logger processes it.
        /// </param>
        /// <param name="args">The arguments to be substituted at the specified locations
        ///  in the format specifier, "fmt".
        /// </param>
        public void Fatal(SubSystem subSystem, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Fatal(fmt, args);
            }
        }

        public void Fatal(SubSystem subSystem, Exception ex, string fmt, params object[] args)
        {
            using (LogContext.PushProperty("SubSystem", s_subSystemNames[(int)subSystem]))
            {
                Serilog.Log.Fatal(ex, fmt, args);
            }
        }

        /// <summary>
        /// Records the details of the given exception of the logger.  This method takes into account the
        /// HD-specific case in which an exception which is originally raised in an out-of-process component,
        /// and which is stringified, then wrapped in a FaultException (and then unwrapped and converted back
        /// to an exception).  In such cases, some details of the exception must be preserved prior to
        /// stringifying the exception and wrapping in a FaultException (both methods of which lose exception
        /// details).  The details are usually preserved by unwrapping the original exception message and
        /// stringifying that.  We have this out-of-process exception when we log a FaultException, here.
        /// </summary>
        /// <param name="ex">The exception containing the details to be logged.</param>
        public void Exception(Exception ex)
        {
            // GetEntryAssembly returns null in some hosts, for example when the process was
            // started from unmanaged code. The null-conditional chain turns that into an empty
            // string.
            string exceptionAssembly = Assembly.GetEntryAssembly()?.GetName()?.Name ?? string.Empty;
            string unavailable = "Unknown";

            string moduleAssemblyName, methodDeclaringName, methodName;
            methodDeclaringName = methodName = moduleAssemblyName = unavailable;

            // TargetSite is null when the exception was created but never thrown, or when the
            // throwing method cannot be resolved. The three names then stay "Unknown".
            if (ex.TargetSite != null)
            {
                moduleAssemblyName = ex.TargetSite.Module.Assembly.GetName().Name;
                methodName = ex.TargetSite.Name;

                if (ex.TargetSite.DeclaringType != null)
                {
                    methodDeclaringName = ex.TargetSite.DeclaringType.Name;
                }
            }

            // Both helpers parse the first ":line" marker in the stack trace text. They only find
            // one when debug symbols were available, and otherwise give "Unavailable" and 0.
            string fileName = GetFileName(ex);
            int lineNumber = GetLineNumber(ex);
            string exceptionType = ex.GetType().ToString();
            string exceptionMessage = ex.Message;
            // The placeholders are filled by position. The arguments below must stay in this
            // order: EntryAssembly, AssemblyName, FileName, LineNumber, TypeName, MethodName,
            // ExceptionName, ExceptionMessage.
            const string template = "Exception Details\r\n" +
                                    "Entry Assembly: {EntryAssembly}\r\n" +
                                    "Assembly: {AssemblyName}\r\n" +
                                    "File: {FileName}\r\n" +
                                    "Line number: {LineNumber}\r\n" +
                                    "Type: {TypeName}\r\n" +
                                    "Method: {MethodName}\r\n" +
                                    "Exception type: {ExceptionName}\r\n" +
                                    "Exception message: {ExceptionMessage}";

            // No SubSystem property is pushed here, so this event has none unless the caller
            // pushed one.
            Serilog.Log.Error(ex, template, exceptionAssembly, moduleAssemblyName, fileName, lineNumber,
                              methodDeclaringName, methodName, exceptionType, exceptionMessage);
        }

        /// <summary>
        /// Use this method, when a <see cref="System.ServiceModel.FaultException"/> is encountered to log
        /// short exception details that may not be available to the log.
        /// Method avoids using expensive exception ToString() or relying on Serilog and destructuring policies VS the limited access to 'Fault Exception' details.
        /// </summary>
        /// <param name="exceptionType">To be used from <see cref="Type.ToString()"/> call.</param>
        /// <param name="exceptionMessage">To be used from <see cref="Exception.Message"/> property.</param>
        /// <param name="stackTrace">To be used from <see cref="Exception.StackTrace"/> property.</param>
        public void FaultException(string exceptionType, string exceptionMessage, string stackTrace)
        {
            // The three strings are logged as given. Nothing here takes them from an exception, so
            // the caller decides how much detail appears.
            const string template = "Fault Exception Details\n" +
                                    "Type: {ExceptionType}\n" +
                                    "Message: {ExceptionMessage}\n" +
                                    "Stack trace:\n" +
                                    "{StackTrace}";
            Serilog.Log.Error(template, exceptionType, exceptionMessage, stackTrace);
        }

        public void Event(SubSystem subSystem, string eventName, params (string Key, object value)[] attributes)
        {
            // Nothing happens when no telemetry sink is set.
            s_telemetrySink?.RaiseEvent(subSystem, eventName, attributes);
        }

        public TimedLogEvent StartTimedEvent(SubSystem subSystem, string eventName, params (string Key, object value)[] attributes)
        {
            // A new TimedLogEvent is returned for each call, using the sink current at that
            // moment. Replacing the sink later does not affect events already started.
            return new TimedLogEvent(s_telemetrySink, subSystem, eventName, attributes);
        }

        public void Metric(SubSystem subSystem, string metricName, double value)
        {
            // Nothing happens when no telemetry sink is set.
            s_telemetrySink?.CollectMetric(subSystem, metricName, value);
        }

        /// <summary>
        /// Shared base configuration for every Initialize* method. Callers add sinks or level
        /// overrides to the returned object before calling CreateLogger.
        /// </summary>
        private static LoggerConfiguration GetDefaultLoggerConfiguration(string minLogLevel = "Information", string casName = null)
        {
            // A null or empty name falls back to DefaultCasName, so the CasName property is never
            // empty.
            if (string.IsNullOrEmpty(casName))
                casName = DefaultCasName;
            // An unrecognised level string becomes Information rather than throwing.
            var serilogLevel = GetLogLevel(minLogLevel);
            // This line runs before the new logger exists. It goes to whatever Serilog.Log.Logger
            // is at that moment, so on the first initialization it may go nowhere.
            Log.Info(SubSystem.AssemblyService, "Minimum log level set to {logLevel}", serilogLevel);
            // ReadFrom.AppSettings comes first so that the explicit MinimumLevel.Is call after it
            // overrides any minimum level set in app settings. Sinks declared in app settings are
            // still kept.
            return new LoggerConfiguration()
                .ReadFrom.AppSettings().MinimumLevel.Is(serilogLevel)
                .Enrich.WithProperty("MachineName", Environment.MachineName)
                .Enrich.WithProcessName()
                .Enrich.WithProcessId()
                .Enrich.WithThreadId()
                .Enrich.FromLogContext()
                .Enrich.With<ExceptionDataEnricher>()
                .Enrich.WithProperty("CasName", casName);
        }

        /// <summary>
        /// Example: "   at A.B() in C:\src\Foo.cs:line 42" is cut at ":line" and split on '\',
        /// which gives "Foo.cs". Only the first frame that has ":line" counts.
        /// </summary>
        private string GetFileName(Exception error)
        {
            // Get the line where the exception was thrown.
            string stackTrace = error.StackTrace;

            if (stackTrace == null)
                return "Unavailable";

            // Stack traces without file information, such as release builds without symbols,
            // contain no ":line" and give "Unavailable".
            int fileExtensionIndex = stackTrace.IndexOf(":line");

            if (fileExtensionIndex == -1)
                return "Unavailable";

            // Strip out information on the C# file.
            var fileAndPath = stackTrace.Substring(0, fileExtensionIndex).Split('\\');
            return fileAndPath[fileAndPath.Length - 1];
        }

        /// <summary>
        /// Example: splitting "in C:\src\Foo.cs:line 42\r\n   at ..." on spaces gives the token
        /// "C:\src\Foo.cs:line" followed by "42\r\n". The digits at the start, 42, are the result.
        /// </summary>
        private int GetLineNumber(Exception error)
        {
            // Get the line where the exception was thrown.
            string stackTrace = error.StackTrace;

            // A null stack trace means the exception was never thrown. 0 stands for "no line".
            if (stackTrace == null)
                return 0;

            // Get the lines to the stack trace starting with the location where the error was thrown.
            var strArray = stackTrace.Split(' ');

            // Find :line in the stack trace
            int i = 0;
            while (i < strArray.Length)
            {
                if (strArray[i].EndsWith(":line"))
                    break;
                i++;
            }

            // Make sure we have enough elements in the string array to not have an index exception
            if (i == strArray.Length)
                return 0;

            // Get the line number string. We know the format is like "d+" so
            // count forward to the first non-digit.
            string number = strArray[i + 1];
            int index = 0;
            // Counts the leading digits only, so any newline or text after the number is dropped.
            while (index < number.Length)
            {
                if (!Char.IsDigit(number[index]))
                    break;
                index++;
            }

            //if the string doesn't contain any digits, return unavailable
            if (index <= 0)
                return 0;

            // The leading digits can be longer than Int32 allows, in which case Convert.ToInt32
            // throws OverflowException. Normal line numbers fit.
            return Convert.ToInt32(number.Substring(0, index));
        }

        /// <summary>
        /// Hides answer values in log output but keeps their length. Example: "Smith" becomes
        /// "*****".
        /// </summary>
        private string MaskData(string data)
        {
            // Null and empty input come back unchanged, so a null value still logs as null.
            if (string.IsNullOrEmpty(data))
                return data;

            // The data is replaced with '*' characters.
            if (string.IsNullOrWhiteSpace(data))
                return data;
            else
            {
                return new String('*', data.Length);
            }
        }

        /// <summary>
        /// Returns the set Minimum level of Logging.
        /// </summary>
        /// <param name="minLevel">Minimum logging level set in application settings.</param>
        private static LogEventLevel GetLogLevel(string minLevel)
        {
            LogEventLevel minLogLevel;
            // The parse ignores case, so "warning" and "Warning" both give LogEventLevel.Warning.
            // Enum.TryParse also accepts numeric strings, so "3" gives Warning too.
            if (!Enum.TryParse(minLevel, true, out minLogLevel))
            {
                // Null, empty or unknown names all end up at Information.
                minLogLevel = LogEventLevel.Information;
            }
            return minLogLevel;
        }

        #region Template Context Loader
        public void CreatingTemplateContext(string templateFilePath, string accessMode, bool isAsync)
        {
            Debug(SubSystem.Components, "Creating template context for the template file \"{TemplateFilePath}\" with an access mode of \"{AccessMode}\", Async={IsAsync}",
                                   templateFilePath, accessMode, isAsync);
        }

        public void TemplateContext(string templateFilePath, string templateId, string additionalTemplatesCount)
        {
            Debug(SubSystem.Components, "Template context extra info: \"{TemplateFilePath}\", template id \"{templateId}\", additional templates count of {addionalTemplatesCount}",
                                    templateFilePath, templateId, additionalTemplatesCount);
            // Both null and empty IDs cause this warning. It follows the Debug line above, so it
            // shows at Warning level even when Debug output is off.
            if (String.IsNullOrEmpty(templateId))
            {
                Warning(SubSystem.Components, "Template ID for \"{TemplateFilePath}\" is null", templateFilePath);
            }
        }
        #endregion

        #region Component Collection Loader
        public void CreatingComponentCollection(string componentFilePath, string accessMode, bool isAsync)
        {
            Debug(SubSystem.Components, "Creating component collection for the component file {ComponentFilePath} with an access mode of {AccessMode}, Async={IsAsync}",
                                   componentFilePath, accessMode, isAsync);
        }
        #endregion

        #region Component Collection
        public void SynchronousComponentFileSave(string componentFilePath)
        {
            Debug(SubSystem.Components, "Synchronously saving the component file {ComponentFilePath}", componentFilePath);
        }

        public void AsynchronousComponentFileSave(string componentFilePath)
        {
            Debug(SubSystem.Components, "Asynchronously saving the component file {ComponentFilePath}", componentFilePath);
        }

        public void CreateContextSnapshot(string itemFilePath, string milliseconds)
        {
            Debug(SubSystem.Components, "Creating component snapshot for {ItemFilePath} in {Milliseconds} milliseconds",
                                     itemFilePath, milliseconds);
        }
        #endregion

        #region Parser
        public void BeginParseTemplateField()
        {
            Verbose(SubSystem.Parsing, "Beginning to parse template field");
        }

        public void EndParseTemplateField()
        {
            Verbose(SubSystem.Parsing, "Finished to parse template field");
        }

        public void InsertFormattedMergeText(string variable, string value)
        {
            // The variable name is logged as is. Only the value is masked.
            Verbose(SubSystem.Parsing, "Inserting formatted merge text variable {variable} with value {value}", variable, MaskData(value));
        }

        public void InsertFormattedParaNumText(string level)
        {
            Verbose(SubSystem.Parsing, "Inserting formatted paragraph text with level {level}", level);
        }

        public void InsertFormattedUnansText(string text)
        {
            // Unanswered text and form text can contain answer content, so they are masked like
            // values.
            Verbose(SubSystem.Parsing, "Inserting formatted unanswered text {text}", MaskData(text));
        }

        public void InsertFormText(string text)
        {
            Verbose(SubSystem.Parsing, "Inserting form text {text}", MaskData(text));
        }

        public void MergeField()
        {
            Verbose(SubSystem.Parsing, "Merge field started");
        }

        public void FormatValue(string variable, string value, string type)
        {
            // The masked value is passed last to match the {value} placeholder, after {variable}
            // and {type}.
            Verbose(SubSystem.Parsing, "Formating variable {variable} of type {type} with value {value}", variable, type, MaskData(value));
        }

        public void FormatMCValue(string variable, string format, string valueType)
        {
            // No value is logged here, so nothing needs masking. The format string is written as
            // is.
            Verbose(SubSystem.Parsing, "Formating multiple choice variable {variable} of type {valueType} with format {format}", variable, valueType, format);
        }

        public void FormatTFPunctuation(string variable, string format, string valueType)
        {
            Verbose(SubSystem.Parsing, "Formating true false variable {variable} of type {valueType} with format {format}", variable, valueType, format);
        }

        public void ParseSpecialMCFmt(string variable)
        {
            Verbose(SubSystem.Parsing, "Parsing Special multiple choice variable {variable} format", variable);
        }

        public void TemplateField(string field)
        {
            Verbose(SubSystem.Parsing, "Parsing template field {field}", field);
        }

        public void ParseVariableReference(string variable, string type)
        {
            Verbose(SubSystem.Parsing, "Parsing variable reference {variable} of type {type}", variable, type);
        }

        public void ParseVariableName(string variable)
        {
            Verbose(SubSystem.Parsing, "Parsing variable name: {variable}", variable);
        }
        #endregion

        #region Field Editor
        public void FieldInserted(string fieldType)
        {
            Debug(SubSystem.FieldEditor, "{FieldType} field inserted", fieldType);
        }

        public void FieldUpdated(string fieldType)
        {
            Debug(SubSystem.FieldEditor, "{FieldType} field updated", fieldType);
        }
        #endregion

        #region Composer Process
        public void ComposerProcessStarted()
        {
            Info(SubSystem.ComposerProcess, "Composer process started");
        }

        public void ComposerProcessExited()
        {
            Info(SubSystem.ComposerProcess, "Composer process exited");
        }

        public void CreatingComposerWindow()
        {
            Info(SubSystem.ComposerProcess, "Creating Composer window");
        }

        public void ClosingComposerWindow()
        {
            Info(SubSystem.ComposerProcess, "Closing Composer window");
        }

        public void OpeningComposerTemplate(string templateFilePath)
        {
            Info(SubSystem.ComposerProcess, "Opening the template file {TemplateFilePath} in Composer", templateFilePath);
        }

        public void ClosingComposerTemplate(string templateFilePath)
        {
            Info(SubSystem.ComposerProcess, "Closing the template file {TemplateFilePath} in Composer", templateFilePath);
        }
        #endregion

        #region Inter-Process Communications
        /// <summary>
        ///  Context: The transmitting process.
        /// </summary>
        /// <param name="pipeName">The name of the Named Pipe.</param>
        /// <param name="processName">The name of this process.</param>
        public void IPCListening(string pipeName, string processName)
        {
            Verbose(SubSystem.IPC, "Listening for connection on pipe {PipeName} in {ProcessName} process", pipeName, processName);
        }

        /// <summary>
        ///  Context: The listening process.
        /// </summary>
        /// <param name="pipeName">The name of the Named Pipe.</param>
        /// <param name="processName">The name of this process.</param>
        public void IPCPipeConnected(string pipeName, string processName)
        {
            Verbose(SubSystem.IPC, "Pipe connected on {PipeName} in {ProcessName} process", pipeName, processName);
        }

        /// <summary>
        ///  Context: Typically the listening process.
        /// </summary>
        /// <param name="pipeName">The name of the Named Pipe.</param>
        /// <param name="processName">The name of this process.</param>
        public void IPCPipeDisconnected(string pipeName, string processName)
        {
            Verbose(SubSystem.IPC, "Pipe disconnected on {PipeName} in {ProcessName} process", pipeName, processName);
        }

        /// <summary>
        ///  Context: The listening process.
        /// </summary>
        /// <param name="pipeName">The name of the Named Pipe.</param>
        /// <param name="processName">The name of this process.</param>
        /// <param name="messagePayload">.Net XML-serialized message.</param>
        public void IPCPipeReceivedMessage(string pipeName, string processName, string messagePayload)
        {
            // ":l" writes the string payload without the quotes Serilog normally puts around
            // string values, so the XML stays readable. The whole payload is logged unmasked.
            Verbose(SubSystem.IPC, "Pipe received message on {PipeName} in {ProcessName} process:\n {MessagePayload:l}", pipeName, processName, messagePayload);
        }

        /// <summary>
        ///  Context: The transmitting process.
        /// </summary>
        /// <param name="pipeName">The name of the Named Pipe.</param>
        /// <param name="processName">The name of this process.</param>
        public void IPCConnectToPipe(string pipeName, string processName)
        {
            Verbose(SubSystem.IPC, "Connected to pipe {PipeName} from {ProcessName} process", pipeName, processName);
        }

        /// <summary>
        ///  Context: The transmitting process.
        /// </summary>
        /// <param name="pipeName">The name of the Named Pipe.</param>
        /// <param name="processName">The name of this process.</param>
        /// <param name="messagePayload">.Net XML-serialized message.</param>
        public void IPCSentPipeMessage(string pipeName, string processName, string messagePayload)
        {
            // Same literal formatting as the received-message case. Large payloads make large log
            // entries.
            Verbose(SubSystem.IPC, "Sent message on pipe {PipeName} from {ProcessName} process:\n {MessagePayload:l}", pipeName, processName, messagePayload);
        }

        public void IPCExceptionDuringRead(string pipeName, string processName, Exception ex)
        {
            string exceptionType = ex.GetType().ToString();
            const string template = "Exception during pipe read on {PipeName} from process {ProcessName}:\n" +
                                    "Exception: {ExceptionType}\n" +
                                    "Message: {Message}";
            // The short summary is written at Verbose under the IPC subsystem. Exception(ex) then
            // always logs the full details at Error.
            Verbose(SubSystem.IPC, template, pipeName, processName, exceptionType, ex.Message);
            // The Error entry from Exception carries no IPC SubSystem property, because the using
            // block that pushed it has already closed.
            Exception(ex);
        }

        public void IPCExceptionDuringWrite(string pipeName, string processName, Exception ex)
        {
            string exceptionType = ex.GetType().ToString();
            const string template = "Exception during pipe write on {PipeName} from process {ProcessName}:\n" +
                                    "Exception: {ExceptionType}\n" +
                                    "Message: {Message}";
            // Same two-step logging as a pipe read failure: a Verbose summary, then the full
            // details at Error.
            Verbose(SubSystem.IPC, template, pipeName, processName, exceptionType, ex.Message);
            Exception(ex);
        }
        #endregion

        #region Language functionality
        /// <summary>
        /// Format a number signal.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="number"></param>
        public void FormatNumber(string format, string number)
        {
            // The number is treated as answer data and masked. The format string is not masked.
            Debug(SubSystem.Language, "Formatting number {number} with format {format}", MaskData(number), format);
        }
        #endregion

        #region Document Assembly
        /// <summary>
        /// Signals the assembler to begin interpreting an interview and assembling a compiled document..
        /// </summary>
        /// <param name="templateFilePath">Where the template file was read.</param>
        public void BeginTemplateTranslation(string templateFilePath)
        {
            Debug(SubSystem.Parsing, "Begin translating the template file {TemplateFilePath}", templateFilePath);
        }

        /// <summary>
        /// Signals the completion of assembling a compiled document from a template file and interview.
        /// </summary>
        /// <param name="templateFilePath">Where the template file was read.</param>
        /// <param name="elapsedMilliseconds">The time it took to translate the compiled document.</param>
        public void SuccessfulTemplateTranslation(string templateFilePath, string elapsedMilliseconds)
        {
            Debug(SubSystem.Parsing, "The template file {TemplateFilePath} was successfully translated in {ElapsedMilliseconds} milliseconds", templateFilePath, elapsedMilliseconds);
        }

        /// <summary>
        /// An error at the server-side parser resulted when the interpreter tried to compile a document from a template and an interview.
        /// This error is based on bad logic.
        /// </summary>
        /// <param name="templateFilePath">Where the template file was read.</param>
        /// <param name="parserError">The exception reported from the server-side parser.</param>
        public void TemplateTranslationParserError(string templateFilePath, string parserError)
        {
            // The parser error is logged at Debug, so it is hidden at the default Information
            // level.
            Debug(SubSystem.Parsing, "Translating the template file {TemplateFilePath} resulted in the parser error {ParserError}", templateFilePath, parserError);
        }

        /// <summary>
        /// An error resulted when the interpreter tried to compile a document from a template and an interview.
        /// </summary>
        /// <param name="templateFilePath">Where the template file was read.</param>
        /// <param name="translationError">The error encountered during translation.</param>
        public void TemplateTranslationError(string templateFilePath, string translationError)
        {
            // Translation errors are also logged at Debug and are hidden at the default
            // Information level.
            Debug(SubSystem.Parsing, "Translating the template file {TemplateFilePath} resulted in the translation error {TranslationError}", templateFilePath, translationError);
        }

        /// <summary>
        /// When translating using preset metadata.
        /// </summary>
        /// <param name="templateFilePath">Where the template file was read.</param>
        public void UsingPresetTemplateMetadata(string templateFilePath)
        {
            Debug(SubSystem.Parsing, "Using preset metadata for processing the template file {TemplateFilePath}", templateFilePath);
        }

        public void TemplateMetadataCacheLookup(string templateFilePath)
        {
            Debug(SubSystem.Parsing, "Looking up the metadata for the template file {TemplateFilePath} in the metadata cache", templateFilePath);
        }

        public void LoadingTemplateMetadataIntoCache(string templateFilePath)
        {
            Debug(SubSystem.Parsing, "Loading the metadata for the template file {TemplateFilePath} into the metadata cache", templateFilePath);
        }

        public void UsingPresetTemplateContext(string templateFilePath)
        {
            Debug(SubSystem.Parsing, "Using a preset template context for processing the template file {TemplateFilePath}", templateFilePath);
        }

        public void LoadingComponentCollectionIntoCache(string componentFilePath)
        {
            Debug(SubSystem.Parsing, "Loading the component collection for the component file {ComponentFilePath} into the component collection cache", componentFilePath);
        }

        public void UsingPresetComponentCollection(string componentFilePath)
        {
            Debug(SubSystem.Parsing, "Using a preset component collection for processing the component file {ComponentFilePath}", componentFilePath);
        }

        public void ComponentCollectionCacheLookup(string componentFilePath)
        {
            Debug(SubSystem.Parsing, "Looking up the component collection for the component file {ComponentFilePath} in the component collection cache", componentFilePath);
        }

        public void ServiceCallToTranslateTemplate(string templateFilePath)
        {
            Debug(SubSystem.Parsing, "Calling workspace services to translate the template file {TemplateFilePath}", templateFilePath);
        }

        public void ReturnFromServiceCallToTranslateTemplate(string templateFilePath)
        {
            Debug(SubSystem.Parsing, "Return from workspace services to translate the template file {TemplateFilePath}", templateFilePath);
        }

        public void SynchronousJavaScriptInterviewFileSave(string interviewFilePath)
        {
            Debug(SubSystem.Parsing, "Synchronously saving the JavaScript interview file {InterviewFilePath}", interviewFilePath);
        }

        public void AsynchronousJavaScriptInterviewFileSave(string interviewFilePath)
        {
            Debug(SubSystem.Parsing, "Asynchronously saving the JavaScript interview file {InterviewFilePath}", interviewFilePath);
        }

        public void SynchronousInterviewManifestFileSave(string manifestFilePath)
        {
            Debug(SubSystem.Parsing, "Synchronously saving the interview manifest file {ManifestFilePath}", manifestFilePath);
        }

        public void AsynchronousInterviewManifestFileSave(string manifestFilePath)
        {
            Debug(SubSystem.Parsing, "Asynchronously saving the interview manifest file {ManifestFilePath}", manifestFilePath);
        }
        #endregion

        #region Parsing
        public void ParseItem(string template)
        {
            Verbose(SubSystem.Parsing, "Parsing item {item}", template);
        }

        public void ParseCompLib(string item)
        {
            Verbose(SubSystem.Parsing, "Parsing component library {item}", item);
        }

        public void ParseTemplate(string template, string purpose)
        {
            Verbose(SubSystem.Parsing, "Parsing template {template} with purpose {purpose}", template, purpose);
        }

        public void ParseFormat(string type, string format)
        {
            Verbose(SubSystem.Parsing, "Parsing format {format} for the value type {type}", format, type);
        }

        public void BaseTemplateField(string field)
        {
            Verbose(SubSystem.Parsing, "Parsing base template field {field}", field);
        }

        public void ServerParserAssemble(string template)
        {
            Verbose(SubSystem.Parsing, "Server Parser Assemble started for template {template}", template);
        }
        #endregion Parsing

        #region Template Editing
        public void GetTemplateFieldSnapshot(string templateFilePath, string elapsedMilliseconds)
        {
            Debug(SubSystem.TemplateEditing, "Template field snapshot created for {TemplateFilePath} in {ElapsedMilliseconds} milliseconds.", templateFilePath, elapsedMilliseconds);
        }

        public void OutOfProcessTemplateChange(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Out of process template change to {TemplateFilePath}", templateFilePath);
        }

        public void InProcessTemplateChange(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "In process template change to {TemplateFilePath}", templateFilePath);
        }

        public void SendingMetadata(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Sending metadata for the template {TemplateFilePath} to workspace services.", templateFilePath);
        }

        public void ReturnFromSendingMetadata(string templateFilePath, string elapsedMilliseconds)
        {
            Debug(SubSystem.TemplateEditing, "Return from sending metadata for the template {TemplateFilePath} to workspace services. Elapsed time {ElapsedMilliseconds} milliseconds.", templateFilePath, elapsedMilliseconds);
        }

        public void SaveRelatedFilesSynchronously(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Saving related files synchronously for the template {TemplateFilePath}.", templateFilePath);
        }

        public void SaveRelatedFilesAsynchronously(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Saving related files asynchronously for the template {TemplateFilePath}.", templateFilePath);
        }

        public void CreateTemplateLockFile(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Creating a lock file for the template {TemplateFilePath}.", templateFilePath);
        }

        public void DeleteTemplateLockFile(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Deleting a lock file for the template {TemplateFilePath}.", templateFilePath);
        }

        public void SaveTemplate(string templateFilePath, string elapsedMilliseconds)
        {
            Debug(SubSystem.TemplateEditing, "Saving template {TemplateFilePath}. Elapsed time {ElapsedMilliseconds} milliseconds.", templateFilePath, elapsedMilliseconds);
        }

        public void BeginInterviewUpdate(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Begin interview update for template {TemplateFilePath}.", templateFilePath);
        }

        public void AddTemplateToTranslationServices(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Added the template {TemplateFilePath} to translation services.", templateFilePath);
        }

        public void RemoveTemplateFromTranslationServices(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Removed the template {TemplateFilePath} from translation services.", templateFilePath);
        }

        public void SaveInterview(string interviewFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Saving the interview {InterviewFilePath}.", interviewFilePath);
        }

        public void SaveManifest(string manifestFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Saving the manifest {ManifestFilePath}.", manifestFilePath);
        }

        public void BeginMetadataUpdate(string templateFilePath)
        {
            Verbose(SubSystem.TemplateEditing, "Begin metadata update for template {TemplateFilePath}.", templateFilePath);
        }

        public void EndMetadataUpdate(string templateFilePath)
        {
            Verbose(SubSystem.TemplateEditing, "End metadata update for template {TemplateFilePath}.", templateFilePath);
        }

        public void SaveTemplateAndRelatedFiles(string templateFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Saving template and related files for the template {TemplateFilePath}.", templateFilePath);
        }

        public void SaveComponentRelatedFiles(string componentFilePath)
        {
            Debug(SubSystem.TemplateEditing, "Saving component related files for {ComponentFilePath}.", componentFilePath);
        }
        #endregion

        #region Source Control Plugin Producer
        public void SourceControlPluginDebug(string pluginIdentity, string message)
        {
            // The subsystem name here is a literal, not taken from s_subSystemNames, so no
            // SubSystem enum value exists for it.
            using (LogContext.PushProperty("SubSystem", "Source Control Plugin"))
            using (LogContext.PushProperty("PluginIdentity", pluginIdentity))
            {
                // The message is still parsed as a message template. Braces in plugin text become
                // named properties with no value.
                Serilog.Log.Debug(message);
            }
        }

        public void SourceControlPluginDebug(string pluginIdentity, string message, params object[] propertyValues)
        {
            using (LogContext.PushProperty("SubSystem", "Source Control Plugin"))
            using (LogContext.PushProperty("PluginIdentity", pluginIdentity))
            {
                // The message is treated as a template. propertyValues fill its placeholders by
                // position.
                Serilog.Log.Debug(message, propertyValues);
            }
        }

        public void SourceControlPluginInfo(string pluginIdentity, string message)
        {
            using (LogContext.PushProperty("SubSystem", "Source Control Plugin"))
            {
                // The plugin text goes in as a property value, not as a template, so braces in it
                // are logged literally.
                Serilog.Log.Information("Source Control Plugin {PluginIdentity} reporting Information message: {Message}", pluginIdentity, message);
            }
        }

        public void SourceControlPluginError(string pluginIdentity, string message)
        {
            using (LogContext.PushProperty("SubSystem", "Source Control Plugin"))
            {
                Serilog.Log.Error("Source Control Plugin {PluginIdentity} reporting Error message: {Message}", pluginIdentity, message);
            }
        }

        public void SourceControlPluginException(string pluginIdentity, Exception ex)
        {
            // Same detail gathering as Exception(ex). This version takes the plugin identity
            // instead of the entry assembly.
            string unavailable = "Unknown";

            string moduleAssemblyName, methodDeclaringName, methodName;
            methodDeclaringName = methodName = moduleAssemblyName = unavailable;

            if (ex.TargetSite != null)
            {
                moduleAssemblyName = ex.TargetSite.Module.Assembly.GetName().Name;
                methodName = ex.TargetSite.Name;

                if (ex.TargetSite.DeclaringType != null)
                {
                    methodDeclaringName = ex.TargetSite.DeclaringType.Name;
                }
            }

            string fileName = GetFileName(ex);
            int lineNumber = GetLineNumber(ex);
            string exceptionType = ex.GetType().ToString();
            string exceptionMessage = ex.Message;

            // Positional order must match the arguments below: PluginIdentity, AssemblyName,
            // FileName, LineNumber, TypeName, MethodName, ExceptionName, ExceptionMessage.
            const string template = "Exception in Source Control Plugin {PluginIdentity}\r\n" +
                                    "Exception Details\r\n" +
                                    "Assembly: {AssemblyName}\r\n" +
                                    "File: {FileName}\r\n" +
                                    "Line number: {LineNumber}\r\n" +
                                    "Type: {TypeName}\r\n" +
                                    "Method: {MethodName}\r\n" +
                                    "Exception type: {ExceptionName}\r\n" +
                                    "Exception message: {ExceptionMessage}";

            // Unlike Exception(ex), this error carries the plugin SubSystem property, so
            // subsystem-based sink routing can send it to its own destination.
            using (LogContext.PushProperty("SubSystem", "Source Control Plugin"))
            {
                Serilog.Log.Error(ex, template, pluginIdentity, moduleAssemblyName, fileName, lineNumber,
                                  methodDeclaringName, methodName, exceptionType, exceptionMessage);
            }
        }
        #endregion Source Control Plugin Producer

        #region Word Add-In
        public void BeginLoadingWordAddIn()
        {
            Info(SubSystem.WordProcess, "Begin loading Word add-in");
        }

        public void WordAddInLoaded()
        {
            Info(SubSystem.WordProcess, "Word add-in loaded");
        }

        public void WordAddInUnloaded()
        {
            Info(SubSystem.WordProcess, "Word add-in unloaded");
        }

        public void CreatingWordEditorWindow()
        {
            Info(SubSystem.WordProcess, "Creating Word editor window");
        }

        public void ClosingWordEditorWindow()
        {
            Info(SubSystem.WordProcess, "Closing Word editor window");
        }

        public void OpeningWordTemplate(string templateFilePath)
        {
            Info(SubSystem.WordProcess, "Opening the Word template file {TemplateFilePath}", templateFilePath);
        }

        public void ClosingWordTemplate(string templateFilePath)
        {
            Info(SubSystem.WordProcess, "Closing the Word template file {TemplateFilePath}", templateFilePath);
        }
        #endregion

        #region Form Processor
        public void CreateFormProcessorFactory()
        {
            Verbose(SubSystem.FormProcessor, "Create form processor factory.");
        }

        public void FreeFormProcessorFactory()
        {
            Verbose(SubSystem.FormProcessor, "Free form processor factory.");
        }

        public void CreateTextFormProcessor(string templateFilePath, string formProcessorMode)
        {
            Verbose(SubSystem.FormProcessor, "Creating a text form processor for the template file {TemplateFilePath} using the form processor mode {FormProcessorMode}", templateFilePath, formProcessorMode);
        }

        public void CreateFormProcessorFromString()
        {
            Verbose(SubSystem.FormProcessor, "Create form processor from string.");
        }

        public void CreateGraphicalFormProcessor(string templateFilePath, string formProcessorMode)
        {
            Verbose(SubSystem.FormProcessor, "Creating a graphical form processor for the template file {TemplateFilePath} using the form processor mode {FormProcessorMode}", templateFilePath, formProcessorMode);
        }

        public void CreateExtractedFieldFormProcessor(string templateFilePath)
        {
            Verbose(SubSystem.FormProcessor, "Creating an extracted field form processor for the template file {TemplateFilePath}", templateFilePath);
        }

        public void FreeFormProcessor()
        {
            Verbose(SubSystem.FormProcessor, "Free form processor.");
        }

        public void GetNativeFormProcFactory()
        {
            Verbose(SubSystem.FormProcessor, "GetNativeFormProcFactory()");
        }

        public void CreateDocXFormProc(string templateFilePath)
        {
            Verbose(SubSystem.FormProcessor, "CreateDocXFormProc() for {templateFilePath}", templateFilePath);
        }

        public void InsertText(string text)
        {
            Verbose(SubSystem.FormProcessor, "Inserting text {text}", text);
        }

        public void GetOpenXmlAssembly()
        {
            Verbose(SubSystem.FormProcessor, "GetOpenXmlAssembly()");
        }
        #endregion

        #region Author Process
        public void AuthorProcessStarted()
        {
            Info(SubSystem.AuthorProcess, "Author process started");
        }

        public void AuthorProcessExited()
        {
            Info(SubSystem.AuthorProcess, "Author process exited");
        }

        public void WorkspaceWindowCreated()
        {
            Info(SubSystem.AuthorProcess, "Workspace window created");
        }

        public void WorkspaceWindowDestroyed()
        {
            Info(SubSystem.AuthorProcess, "Workspace window destroyed");
        }
        #endregion

        #region Template Packaging
        public void BeginTemplatePackaging(string workspaceFolderPath)
        {
            // This event is tagged with the AuthorProcess subsystem, not TemplatePackaging.
            // Routing by SubSystem puts it in a different destination from the other packaging
            // events.
            Debug(SubSystem.AuthorProcess, "Begin template packaging for workspace {WorkspaceFolderPath}", workspaceFolderPath);
        }

        public void PackageCreationSuccessful(string templateFileName)
        {
            // Also tagged AuthorProcess, unlike the failure and summary events, which use
            // TemplatePackaging.
            Debug(SubSystem.AuthorProcess, "Package creation for {TemplateFileName} successful", templateFileName);
        }

        public void PackageCreationFailed(string templateFileName)
        {
            Debug(SubSystem.TemplatePackaging, "Package creation for {TemplateFileName} failed", templateFileName);
        }

        public void PackagingSucceeded(string workspaceFolderPath, int successful, int total)
        {
            // Logged at Info even when successful is less than total. Only PackagingFailed raises
            // a Warning.
            Info(SubSystem.TemplatePackaging, "Packaging succeeded for workspace {WorkspaceFolderPath}. {Successful} of {Total} templates packaged successfully", workspaceFolderPath, successful, total);
        }

        public void PackagingCancelled(string workspaceFolderPath)
        {
            Info(SubSystem.TemplatePackaging, "Packaging cancelled for workspace {WorkspaceFolderPath}", workspaceFolderPath);
        }

        public void PackagingFailed(string workspaceFolderPath)
        {
            Warning(SubSystem.TemplatePackaging, "Packaging failed for workspace {WorkspaceFolderPath}", workspaceFolderPath);
        }

        public void EndTemplatePackaging(string workspaceFolderPath)
        {
            Debug(SubSystem.TemplatePackaging, "End template packaging for workspace {WorkspaceFolderPath}", workspaceFolderPath);
        }
        #endregion

        #region Workspace Services Logger
        public void WorkspaceServicesStarted()
        {
            Info(SubSystem.WorkspaceServices, "Workspace services started");
        }

        public void WorkspaceServicesStopped()
        {
            Info(SubSystem.WorkspaceServices, "Workspace services stopped");
        }

        public void WorkspaceServicesProcessingChangedFile(string templateFilePath)
        {
            Debug(SubSystem.WorkspaceServices, "Workspace services processing the changed file {TemplateFilePath}", templateFilePath);
        }

        public void WorkspaceServicesCancellingTemplateTranslation(string templateFilePath)
        {
            Debug(SubSystem.WorkspaceServices, "Workspace services cancelling translation for template file {TemplateFilePath}", templateFilePath);
        }

        public void WorkspaceServicesStartingTemplateTranslation(string templateFilePath)
        {
            Debug(SubSystem.WorkspaceServices, "Workspace services starting translation for template file {TemplateFilePath}", templateFilePath);
        }

        public void WorkspaceServicesDebug(string message)
        {
            // The message is passed as a template with no arguments, so any braces in it are read
            // as placeholders.
            Debug(SubSystem.WorkspaceServices, message);
        }
        public void WorkspaceServicesDebug(string fmt, params object[] args)
        {
            Debug(SubSystem.WorkspaceServices, fmt, args);
        }

        public void WorkspaceServicesPerformance(string method, double elapsedMilliSeconds)
        {
            // The elapsed time stays a double property, so sinks keep the number rather than text.
            Verbose(SubSystem.WorkspaceServices, "Workspace Services method, {Method} took {ElapsedMilliSeconds} ms", method, elapsedMilliSeconds);
        }

        #region Workspace Manager
        public void WorkspaceServicesStartingWorkspaceManager(string workspaceFolderPath)
        {
            Debug(SubSystem.WorkspaceServices, "Starting workspace open for {WorkspaceFolderPath}.", workspaceFolderPath);
        }

        public void WorkspaceServicesStoppingWorkspaceManager(string workspaceFolderPath)
        {
            // Note that the message text says "open" even though this runs when the workspace
            // manager is stopping; search logs with that wording in mind.
            Debug(SubSystem.WorkspaceServices, "Starting workspace close for {WorkspaceFolderPath}.", workspaceFolderPath);
        }

        public void WorkspaceServicesProcessingDeletedFile(string templateFilePath)
        {
            Debug(SubSystem.WorkspaceServices, "Workspace services processing the deleted file {TemplateFilePath}", templateFilePath);
        }

        public void WorkspaceServicesAddOrUpdatePerformance(string method, string templateName, double elapsedMilliSeconds)
        {
            Verbose(SubSystem.WorkspaceServices, "Workspace Services AddOrUpdate method: {Method}, for template {TemplateName} took {ElapsedMilliSeconds} ms", method, templateName, elapsedMilliSeconds);
        }

        public void WorkspaceServicesBeginStartWatcherBackgroundTask(string workspaceFolderPath, string generatedFilesPath)
        {
            Verbose(SubSystem.WorkspaceServices, "Workspace Services running background Start Watcher task for {WorkspaceFolderPath} with the generated files at {GeneratedFilesPath}.", workspaceFolderPath, generatedFilesPath);
        }

        public void WorkspaceServicesTemplatesNeedingUpdate(string workspaceFolderPath, Int32 needsUpdateCount)
        {
            Verbose(SubSystem.WorkspaceServices, "Workspace Service background start watcher task for {WorkspaceFolderPath} found {NeedsUpdateCount} templates needing to be updated.", workspaceFolderPath, needsUpdateCount);
        }

        public void WorkspaceServicesStartWatcherBackgroundTaskCompleted(string workspaceFolderPath)
        {
            Verbose(SubSystem.WorkspaceServices, "Workspace Service background start watcher task for {WorkspaceFolderPath} completed.", workspaceFolderPath);
        }

        public void WorkspaceServicesStartWatcherBackgroundTaskCancelled(string workspaceFolderPath)
        {
            Verbose(SubSystem.WorkspaceServices, "Workspace Service background start watcher task for {WorkspaceFolderPath} cancelled.", workspaceFolderPath);
        }
        #endregion Workspace Manager

        #endregion Workspace Services Logger

        #region Web API
        public void WebApiRequest(Guid requestId, string uri, string method)
        {
            // The Web API uses a literal subsystem name plus a RequestId property. Both are pushed
            // for this event only, so request and response entries can be matched by RequestId.
            using (LogContext.PushProperty("SubSystem", "Web Api"))
            using (LogContext.PushProperty("RequestId", requestId))
            {
                Serilog.Log.Information("Received {Uri} request {Method}", uri, method);
            }
        }
        public void WebApiResponse(Guid requestId, string uri, string method, int statusCode, string status )
        {
            using (LogContext.PushProperty("SubSystem", "Web Api"))
            using (LogContext.PushProperty("RequestId", requestId))
            {
                // StatusCode stays an int property. Status is the caller's text for it.
                Serilog.Log.Information("Sending [{Uri} : {Method}] response for {StatusCode} request {Status}", uri, method, statusCode, status);
            }
        }
        public void WebApiOpBegin(Guid requestId, string name, string operation, string message)
        {
            using (LogContext.PushProperty("SubSystem", "Web Api"))
            using (LogContext.PushProperty("RequestId", requestId))
            {
                Serilog.Log.Information("Starting operation {Name}.{Operation}: {Message}", name, operation, message);
            }
        }
        public void WebApiOpEnd(Guid requestId, string name, string operation, string message)
        {
            using (LogContext.PushProperty("SubSystem", "Web Api"))
            using (LogContext.PushProperty("RequestId", requestId))
            {
                Serilog.Log.Information("Completed operation {Name}.{Operation}: {Message}", name, operation, message);
            }
        }
        public void WebApiOpTrace(Guid requestId, string name, string operation, string message)
        {
            using (LogContext.PushProperty("SubSystem", "Web Api"))
            using (LogContext.PushProperty("RequestId", requestId))
            {
                Serilog.Log.Information("Trace operation {Name}.{Operation}: {Message}", name, operation, message);
            }
        }
        public void WebApiWarning(Guid requestId, string name, string operation, string message)
        {
            using (LogContext.PushProperty("SubSystem", "Web Api"))
            using (LogContext.PushProperty("RequestId", requestId))
            {
                // Logged at Warning level even though the message text begins with "Error from
                // operation".
                Serilog.Log.Warning("Error from operation {Name}.{Operation}: {Message}", name, operation, message);
            }
        }
        public void WebApiError(Guid requestId, string name, string operation, string message)
        {
            using (LogContext.PushProperty("SubSystem", "Web Api"))
            using (LogContext.PushProperty("RequestId", requestId))
            {
                // Same template as WebApiWarning but at Error level. Filter on level rather than
                // on the message text to tell the two apart.
                Serilog.Log.Error("Error from operation {Name}.{Operation}: {Message}", name, operation, message);
            }
        }
        #endregion
    }
}
