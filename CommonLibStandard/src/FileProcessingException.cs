/*
 * Exception that carries the path of the file being processed and, optionally, a game ID that
 * defaults to 0.
 */
using System;

namespace CommonLibStandard
{
    public class FileProcessingException : Exception
    {
        public string File { get; set; }
        public long GameID { get; set; }
        public FileProcessingException(string msg, string file, long gameID = 0) : base(msg)
        {
            File = file;
            GameID = gameID;
        }
    }
}
