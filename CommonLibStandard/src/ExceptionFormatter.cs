using System;
using System.Text;

namespace CommonLibStandard
{
    // Helper to format the messages of an exception and its inner exceptions
    public static class ExceptionFormatter
    {
        /// <summary>
        /// includeStackTrace is not read; output holds messages only.
        /// </summary>
        public static string GetMessage(Exception ex, bool includeStackTrace = true)
        {
            var sb = new StringBuilder();
            int level = 0;
            var current = ex;

            while (current != null)
            {
                // Each level is written as "(index):message)", starting at 0 for the outer
                // exception.
                sb.Append($"({level}):{current.Message})");
                current = current.InnerException;
                level += 1;
            }

            return sb.ToString();
        }
    }
}
