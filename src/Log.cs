/*
 * Small logger used by the caches and providers: each call writes one line to standard error with
 * the logger's name, the level and the message, plus a LogMessage's custom key/values.
 */
namespace Mirinex.Log
{
    /// <summary>
    /// The names are printed as they are, inside brackets, such as "[Error]".
    /// </summary>
    public enum PriorityLevel
    {
        Debug,
        Warning,
        Error,
    }

    public class LogMessage
    {
        public string Message { get; private set; } = "";
        public PriorityLevel Level { get; private set; } = PriorityLevel.Warning;
        /// <summary>
        /// SetCustomKeyValue overwrites an existing key, so each key appears once in the written
        /// line.
        /// </summary>
        public Dictionary<string, string> CustomKeyValues { get; } = new Dictionary<string, string>();

        public LogMessage SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public LogMessage SetLevel(PriorityLevel level)
        {
            Level = level;
            return this;
        }

        public LogMessage SetCustomKeyValue(string key, string value)
        {
            CustomKeyValues[key] = value;
            return this;
        }
    }

    /// <summary>
    /// The constructor is private, so CreateLogger is the only way to get one; each call returns a
    /// new instance.
    /// </summary>
    public class Logger
    {
        readonly string name;

        Logger(string name)
        {
            this.name = name;
        }

        public static Logger CreateLogger(string name) => new Logger(name);

        public void Error(string message) => write(PriorityLevel.Error, message);

        /// <summary>
        /// The exception is appended through its ToString, so its type, message and stack trace
        /// follow the text.
        /// </summary>
        public void Error(string message, Exception ex) => write(PriorityLevel.Error, message + " " + ex);

        /// <summary>
        /// Writes at the message's own level, Warning unless SetLevel changed it; with name
        /// "Mirinex.Cache.Redis", level Debug, text "x" and pair a=b the line is
        /// "Mirinex.Cache.Redis [Debug] x a=b".
        /// </summary>
        public void Warning(LogMessage message)
        {
            var text = message.Message;
            foreach (var pair in message.CustomKeyValues)
                text += " " + pair.Key + "=" + pair.Value;
            write(message.Level, text);
        }

        void write(PriorityLevel level, string message)
        {
            // Console.Error is read on every call, so a Console.SetError swap applies from the
            // next line on.
            Console.Error.WriteLine(name + " [" + level + "] " + message);
        }
    }
}
