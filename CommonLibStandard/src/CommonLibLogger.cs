/*
 * Writes each error or information message to a log4net logger and, when one is assigned, to a
 * Microsoft.Extensions.Logging logger too; it also reports the file path of the first rolling-file
 * appender.
 */
using log4net;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Reflection;

namespace CommonLibStandard
{
	public class CommonLibLogger : ICommonLibLogger
	{
		public ILog Log { get; set; } = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public string LogLocation
		{
			get
			{
				var appenders = Log.Logger.Repository.GetAppenders();
				if (appenders == null) return null;

				// Returns null when no rolling-file appender is configured.
				return appenders.OfType<log4net.Appender.RollingFileAppender>().FirstOrDefault()?.File;
			}
		}
		public ILogger MSLogger { get; set; } = null;
		public void LogError(string msg)
		{
			Log.Error(msg);
			if (MSLogger != null) MSLogger.LogError(msg);
		}

		public void LogInformation(string msg)
		{
			Log.Info(msg);
			if (MSLogger != null) MSLogger.LogInformation(msg);

		}
	}
}
