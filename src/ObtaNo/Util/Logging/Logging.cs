/*
 * Routes logging through one swappable sink. LoggerFactory hands out NamedLoggers, which filter by
 * the shared LogLevel, format the message, prefix their name and pass the text to whichever
 * ILogger was set last; InGameLogger is the default. InGameLogger collects the lines in a locked
 * StringBuilder, and UnityLogger also writes each one to UnityEngine.Debug by level.
 */
using System;
using System.Text;

namespace ObtaNo.Util.Logging
{
    /// <summary>
    /// The filters compare levels with &lt;, so this declaration order, DEBUG lowest and ERROR
    /// highest, is what they rely on.
    /// </summary>
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR
    }

    /// <summary>
    /// A message with args is formatted with string.Format; one without args is taken as it is.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void Warn(string message, params object[] args);
        void Error(string message, params object[] args);
    }

    /// <summary>
    /// Hands out named loggers. They write through the logger set last, and drop messages below
    /// LogLevel.
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Read on every write, so changing it affects loggers that have already been handed out.
        /// </summary>
        public static LogLevel LogLevel = LogLevel.DEBUG;
        private static ILogger current = new InGameLogger();

        public static ILogger GetLogger(string name)
        {
            // Each call makes a new logger; it reads current on every write, so SetLogger also
            // redirects loggers already held in static fields.
            return new NamedLogger(name);
        }

        public static void SetLogger(ILogger logger)
        {
            current = logger;
        }

        private class NamedLogger : ILogger
        {
            private string name;

            public NamedLogger(string name)
            {
                this.name = name;
            }

            public void Debug(string message, params object[] args) { Write(LogLevel.DEBUG, message, args); }
            public void Info(string message, params object[] args) { Write(LogLevel.INFO, message, args); }
            public void Warn(string message, params object[] args) { Write(LogLevel.WARN, message, args); }
            public void Error(string message, params object[] args) { Write(LogLevel.ERROR, message, args); }

            private void Write(LogLevel level, string message, object[] args)
            {
                if (level < LoggerFactory.LogLevel)
                {
                    return;
                }
                // The message is formatted here and reaches the sink with no args, so braces in
                // the formatted text pass through Format unchanged instead of being formatted a
                // second time.
                string text = "[" + name + "] " + InGameLogger.Format(message, args);
                switch (level)
                {
                    case LogLevel.DEBUG: current.Debug(text); break;
                    case LogLevel.INFO: current.Info(text); break;
                    case LogLevel.WARN: current.Warn(text); break;
                    // Takes ERROR.
                    default: current.Error(text); break;
                }
            }
        }
    }

    /// <summary>
    /// Keeps what it logs in Output, for the log window.
    /// </summary>
    public class InGameLogger : ILogger
    {
        private StringBuilder output = new StringBuilder();

        public string Output
        {
            get
            {
                // Both Output and Log lock the builder, so reading and appending from different
                // threads do not interleave.
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void Debug(string message, params object[] args) { Log(LogLevel.DEBUG, Format(message, args)); }
        public void Info(string message, params object[] args) { Log(LogLevel.INFO, Format(message, args)); }
        public void Warn(string message, params object[] args) { Log(LogLevel.WARN, Format(message, args)); }
        public void Error(string message, params object[] args) { Log(LogLevel.ERROR, Format(message, args)); }

        protected virtual void Log(LogLevel level, string text)
        {
            // Checked again here because an InGameLogger set as the sink can also be called
            // directly, not only through a NamedLogger.
            if (level < LoggerFactory.LogLevel)
            {
                return;
            }
            lock (output)
            {
                // The level is appended by its enum name, for example "WARN: text".
                output.Append(level).Append(": ").Append(text).Append('\n');
            }
        }

        internal static string Format(string message, object[] args)
        {
            // With no args the message is returned as it is, so a stray brace cannot throw; with
            // args, string.Format throws FormatException on a malformed placeholder.
            if (args == null || args.Length == 0)
            {
                return message;
            }
            return string.Format(message, args);
        }
    }

    /// <summary>
    /// Writes to the engine's Debug log and keeps the Output as well.
    /// </summary>
    public class UnityLogger : InGameLogger
    {
        protected override void Log(LogLevel level, string text)
        {
            // Repeats the base check so that filtered messages skip the Unity console as well as
            // Output.
            if (level < LoggerFactory.LogLevel)
            {
                return;
            }
            // Output is updated first, then the Unity call is chosen by level: ERROR and WARN each
            // get their own, and all others use Debug.Log.
            base.Log(level, text);
            if (level == LogLevel.ERROR)
            {
                UnityEngine.Debug.LogError(text);
            }
            else if (level == LogLevel.WARN)
            {
                UnityEngine.Debug.LogWarning(text);
            }
            else
            {
                UnityEngine.Debug.Log(text);
            }
        }
    }
}
