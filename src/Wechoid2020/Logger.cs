/*
 * Writes messages to the console prefixed with the logger's context, filtered by a minimum level
 * that the constructor fixes at Lv_Info, so Debug calls print nothing while Info and Error print.
 */
using System;

namespace Wechoid2020
{
    public class Logger
    {
        private string Context { get; set; }
        private LogLevel Level { get; set; }

        public enum LogLevel
        {
            Lv_Trace = 0x1,
            Lv_Debug = 0x2,
            Lv_Info = 0x3,
            Lv_Warn = 0x4,
            Lv_Error = 0x5,
            lv_fatal = 0x6,
        }

        public void Debug(string text)
        {
            // A message prints when the configured Level is at or below the call's level; lower
            // enum values mean more verbose output.
            if (Level <= LogLevel.Lv_Debug)
            {
                Console.WriteLine(Context + " : " + text);
            }
        }
        public void Info(string text)
        {
            if (Level <= LogLevel.Lv_Info)
            {
                Console.WriteLine(Context + " : " + text);
            }
        }
        public void Error(string text)
        {
            if (Level <= LogLevel.Lv_Error)
            {
                Console.WriteLine(Context + " : ERROR " + text);
            }
        }

        public Logger(string context)
        {
            Context = context;
            Level = LogLevel.Lv_Info;
        }
    }
}
