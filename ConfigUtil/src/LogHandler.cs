/*
 * Builds Serilog loggers and writes messages tagged with their caller. GetLogger configures a
 * logger with a minimum level, a console sink and a daily rolling file sink. Both sinks use one
 * template that reads ProcessName and LogLevel properties, and LogLevelMapperEnricher supplies
 * LogLevel. WriteFormattedLog walks the current call stack past every type implementing ILogs to
 * find the calling class, method and line. It then prefixes the message pieces with them and, when
 * an exception is given, appends the chain built by Util.parseStackTrace.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using static ConfigUtil.LogConstants;

namespace ConfigUtil
{
    public class LogHandler : ILogs
    {
        public static Logger GetLogger(LogModule module, string logPath = null, LogType? minLevel = null)
        {
            // ProcessName comes from Enrich.WithProcessName and LogLevel from
            // LogLevelMapperEnricher, so both enrichers must stay registered below.
            var outputTemplate = "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}][{ProcessName}][{LogLevel}]{Message}{NewLine}";
            // The trailing dash leaves room for the date stamp the daily rolling interval inserts
            // before the extension.
            var logFileName = module.ToString() + "-.log";

            // A null or empty path falls back to Constants.DEFAULT_LOG_PATH.
            if (String.IsNullOrEmpty(logPath))
            {
                logPath = Constants.DEFAULT_LOG_PATH;
            }

            if (!Directory.Exists(logPath))
            {
                // A failed creation is only written to Trace, and configuration carries on with
                // the same path.
                try
                {
                    Directory.CreateDirectory(logPath);
                }catch(Exception e)
                {
                    Trace.WriteLine("[MeldeRel] ERROR - Logger Directory.CreateDirectory throw Exception : " + e.ToString());
                }

            }

            if (!minLevel.HasValue)
            {
                minLevel = LogType.INFO;
            }

            Serilog.LoggerConfiguration loggerConfig = new Serilog.LoggerConfiguration();
            // OFF matches none of these branches, so Serilog's default minimum (Information) stays
            // in force; OFF only skips the file sink below.
            if (minLevel == LogType.ALL)
            {
                loggerConfig.MinimumLevel.Verbose();
            }
            else if (minLevel == LogType.DEBUG)
            {
                loggerConfig.MinimumLevel.Debug();
            }
            else if (minLevel == LogType.INFO)
            {
                loggerConfig.MinimumLevel.Information();
            }
            else if (minLevel == LogType.WARN)
            {
                loggerConfig.MinimumLevel.Warning();
            }
            else if (minLevel == LogType.ERROR)
            {
                loggerConfig.MinimumLevel.Error();
            }
            else if (minLevel == LogType.FATAL)
            {
                loggerConfig.MinimumLevel.Fatal();
            }

            // Events from sources under the "Microsoft" namespace are kept only from Warning
            // upward, whatever the chosen level.
            loggerConfig.MinimumLevel.Override("Microsoft", LogEventLevel.Warning);
            // The console sink accepts every level, so what reaches it is filtered only by the
            // logger's minimum level.
            loggerConfig.Enrich.FromLogContext()
            .Enrich.WithProcessName()
              .Enrich.With<LogLevelMapperEnricher>()
              .WriteTo.Console(LogEventLevel.Verbose, outputTemplate);

            if(minLevel != LogType.OFF)
            {
                // Positional arguments give a 1 GiB per-file size limit, no buffering, shared
                // access across processes and a new file each day.
                loggerConfig.WriteTo.File(Path.Combine(logPath, logFileName), LogEventLevel.Verbose, outputTemplate, null, 1073741824L, null, false, true, null, Serilog.RollingInterval.Day);
            }

            return loggerConfig.CreateLogger();
        }
        /// <summary>
        /// Composes one line as [class][method][line] followed by each entry of logs and the
        /// optional exception trace. It writes that line only at the level given by type. The
        /// module argument is not used in the body.
        /// </summary>
        public static void WriteFormattedLog(Logger logger,LogType type, LogModule module ,string[] logs,Exception detailException=null)
        {
            StringBuilder sb = null; 
            try
            {
                var className = "";
                var funcName = "";
                var lineNo = 0;


                String detailStacktrace = null;

                // Passing true captures file information, so GetFileLineNumber can return a line;
                // without symbols it gives 0.
                StackTrace stackTrace = new StackTrace(true);
                foreach(StackFrame frame in stackTrace.GetFrames())
                {
                    var method = frame.GetMethod();
                    if (method == null) continue;
                    Type declaringType = method.DeclaringType;
                    // Frames of LogHandler and of any other ILogs implementer are skipped, so the
                    // first remaining frame is the real caller.
                    if (typeof(ILogs).IsAssignableFrom(declaringType)) continue;

                    className = declaringType.Name;
                    funcName = method.Name;
                    lineNo = frame.GetFileLineNumber();

                    break;
                }

                if (detailException != null)
                {
                    // A null result means the parse failed and no detail is appended.
                    detailStacktrace = Util.parseStackTrace(detailException);
                    if (detailStacktrace != null) detailStacktrace = $"(detail : {detailStacktrace})";
                }

                sb = new StringBuilder();
                if (!string.IsNullOrEmpty(className)) sb.AppendFormat("[{0}]", className);
                if (!string.IsNullOrEmpty(funcName)) sb.AppendFormat("[{0}]", funcName);
                // A line number of 0, meaning none was available, is left out of the prefix.
                if (lineNo > 0) sb.AppendFormat("[{0}]", lineNo);

                foreach (var log in logs) sb.AppendFormat("{0} ", log);
                if (!string.IsNullOrEmpty(detailStacktrace)) sb.AppendFormat("{0} ", detailStacktrace);


                // A message is written only when its type matches one of these levels and the
                // logger enables that level; ALL and OFF write nothing.
                if (type == LogType.INFO && logger.IsEnabled(LogEventLevel.Information))
                {
                    logger.Information(sb.ToString());
                }
                else if (type == LogType.DEBUG && logger.IsEnabled(LogEventLevel.Debug))
                {
                    logger.Debug(sb.ToString());
                }
                else if (type == LogType.WARN && logger.IsEnabled(LogEventLevel.Warning))
                {
                    logger.Warning(sb.ToString());
                }
                else if (type == LogType.ERROR && logger.IsEnabled(LogEventLevel.Error))
                {
                    logger.Error(sb.ToString());
                }
                else if (type == LogType.FATAL && logger.IsEnabled(LogEventLevel.Fatal))
                {
                    logger.Fatal(sb.ToString());
                }

            }
            finally
            {
                if (sb != null) sb.Clear();
            }
        }
        /// <summary>
        /// Turns Serilog's level into the LogLevel text used by the output template, naming levels
        /// like the LogType members.
        /// </summary>
        public class LogLevelMapperEnricher : Serilog.Core.ILogEventEnricher
        {
            public void Enrich(LogEvent logEvent, Serilog.Core.ILogEventPropertyFactory propertyFactory)
            {
                var logLevel = string.Empty;

                switch (logEvent.Level)
                {
                    case LogEventLevel.Debug:       logLevel = "DEBUG";     break;
                    case LogEventLevel.Error:       logLevel = "ERROR";     break;
                    case LogEventLevel.Fatal:       logLevel = "FATAL";     break;
                    case LogEventLevel.Information: logLevel = "INFO";      break;
                    // Verbose is shown as ALL because LogType.ALL is the option that maps to
                    // Verbose.
                    case LogEventLevel.Verbose:     logLevel = "ALL"; break;
                    case LogEventLevel.Warning:     logLevel = "WARN";      break;
                }

                // If-absent keeps any LogLevel property the event already carries.
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("LogLevel", logLevel));
            }
        }
    }
}
