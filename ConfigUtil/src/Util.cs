/*
 * Provides a case-insensitive enum parser and a formatter that turns an exception's stack, and
 * those of its inner exceptions, into one compact line.
 */
using System.Diagnostics;

namespace ConfigUtil
{
    public class Util
    {
        /// <summary>
        /// Matching ignores case; a name that matches no member makes Enum.Parse throw.
        /// </summary>
        public static T findEnumType<T>(string typeString)
        {
            return (T)Enum.Parse(typeof(T), typeString, true);
        }

        public static string? parseStackTrace(Exception e)
        {
            string stackTrace = "";
            try
            {
                StackTrace st = new StackTrace(e, true);

                if (st == null) return null;

                var frames = st.GetFrames(); // get method calls (frames)
                if (frames == null || frames.Length < 1) return null;

                // iterate stack frames (One stack frame is the method content executed in the stack)
                string baseSrc = "";
                // Frames are reversed so the outermost call comes first and the throwing method
                // last.
                foreach (StackFrame stackFrame in frames.Reverse())
                {
                    string stackTraceInfo = "";
                    int fileLineNumber = stackFrame.GetFileLineNumber();// get the line number

                    var method = stackFrame.GetMethod(); // get method info

                    var className = method != null && method.ReflectedType != null ? method.ReflectedType.Name : "?";
                    var methodName = method != null ? method.Name : "?";

                    var srcName = Path.GetFileNameWithoutExtension(method.Module.Name);
                    // The outermost frame's module becomes the base; frames from other modules get
                    // their module name as a prefix.
                    if (String.IsNullOrEmpty(baseSrc)) baseSrc = srcName;
                    stackTraceInfo = $"{className}.{methodName}({fileLineNumber})";
                    // For example, a frame in module Lib after a base of App reads
                    // "Lib.Class.Method(12)", while frames in App read "Class.Method(12)".
                    if (!String.IsNullOrEmpty(srcName) && !baseSrc.Equals(srcName))
                    {
                        stackTraceInfo = $"{srcName}.{stackTraceInfo}";
                    }

                    // Entries are joined with " -> ".
                    if (!String.IsNullOrEmpty(stackTrace)) { stackTrace += " -> "; }
                    stackTrace += stackTraceInfo;
                }
                // 내부 exception trace
                var innerEx = e.InnerException;
                if (innerEx != null)
                {
                    if (!String.IsNullOrEmpty(stackTrace)) { stackTrace += " -> "; }
                    stackTrace += innerEx.Message;
                    stackTrace += " : ";
                    // The inner exception is appended as "message : trace" by recursion; a null
                    // inner result adds nothing.
                    stackTrace += parseStackTrace(innerEx);
                }

                return stackTrace;
            }
            catch (Exception)
            {
                // Any failure while formatting yields null.
                return null;
            }
        }
    }
}
