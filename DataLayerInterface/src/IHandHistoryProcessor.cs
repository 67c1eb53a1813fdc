using System.Collections.Generic;
using System.IO;
using System.Text;
using CommonLibStandard;

namespace HandHistoryProcessorInterface
{
    /// <summary>
    /// Splits a hand history file into hands, tells whether its site is supported, and replays
    /// the hands into games.
    /// </summary>
    public interface IHandHistoryProcessor
    {
        List<StringBuilder> ReadGames(Stream stream);
        bool isSupported(string[] lines);
        ProcessingResults processGames(List<StringBuilder> gamesInFile, List<Game> gamesInFileOut, string fileName, string fileHash);
    }
}
