namespace CommonLibStandard
{
    /// <summary>
    /// The logger every part is handed; CommonLibLogger writes to log4net.
    /// </summary>
    public interface ICommonLibLogger
    {
        void LogInformation(string msg);
        void LogError(string msg);
    }
}
