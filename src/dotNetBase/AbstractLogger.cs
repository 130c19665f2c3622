using System.Diagnostics;
using System.Runtime;

namespace dotNetBase
{
    /// <summary>
    /// Holds shared logger settings only. The internal fields let code in the same assembly bypass
    /// these properties, including the lock around _switch.
    /// </summary>
    public abstract class AbstractLogger
    {
        internal bool throwExceptions = false;
        internal string logFileName = "DefaultLog.log";
        internal long maxLogFileSize = -1;
        internal TraceSwitch _switch;
        private readonly object switchLock = new object();

        internal const string sERROR_LEVEL = "Error";
        internal const string sINFO_LEVEL = "Info";
        internal const string sWARNING_LEVEL = "Warning";
        internal const long MB_CONVERSION = 1048576; // 1024 * 1024 aka 1048576 bytes per 1MB

        protected AbstractLogger()
        {
        }

        /// <summary>
        /// Whether or not the Logger should throw exceptions.
        ///
        /// By default this value is set to false.  Thus any Logger exceptions will be suppressed unless
        /// this value is set to true.
        /// </summary>
        public bool ThrowExceptions
        {
            get { return throwExceptions; }
            set { throwExceptions = value; }
        }

        public long MaxLogFileSize
        {
            get { return maxLogFileSize; }
            set { maxLogFileSize = value; }
        }

        public string LogFileName
        {
            get { return logFileName; }
        }

        /// <summary>
        /// The lock covers only swapping the TraceSwitch reference, not changes to the level of the
        /// switch it returns.
        /// </summary>
        public TraceSwitch TraceLevel
        {
            get
            {
                lock (switchLock)
                    return _switch;
            }
            set
            {
                lock (switchLock)
                    _switch = value;
            }
        }
    }   
}
