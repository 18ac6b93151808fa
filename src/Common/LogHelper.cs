/*
 * Formats each message as one "[level] caption: content" line and sends it to
 * System.Diagnostics.Trace. The line reaches whichever trace listeners are configured.
 */
using System.Diagnostics;

namespace Common.Log
{
    public enum ErrLevel
    {
        Debug,
        Info
    }

    public class MsgInfo
    {
        public string Caption { get; set; }

        public string Content { get; set; }

        public ErrLevel ErrLevel { get; set; }
    }

    /// <summary>
    /// 日志：每条消息一行（级别、标题、内容）
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(MsgInfo msg)
        {
            Trace.WriteLine(string.Format("[{0}] {1}: {2}", msg.ErrLevel, msg.Caption, msg.Content));
        }
    }
}
