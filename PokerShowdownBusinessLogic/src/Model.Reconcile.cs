/*
 * Moves parsed results from a ProcessingResults into the database through a repository from
 * IContextFactory. ReconcilePlayersAndGames writes games, then players, then hand histories unless
 * options.ReprocessHandHistories is set. ReconcilePlayerGames writes player games and their
 * rounds. Each pass splits its list into fixed-size chunks and loads the stored rows whose keys
 * match the chunk, read with no tracking. It then strips navigation properties from every input
 * entity and hands it to ReconcileEntity with that dictionary. SaveChanges runs once per pass, and
 * progress is reset to 0 afterwards, so the input objects no longer hold their links once these
 * methods return.
 */
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerShowdown_BusinessLogic_Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// Provides all the business logic for the application (No GUI in Business Logic or Data Access)
    /// </summary>
    public partial class Model : IModel
    {
        /// <summary>
        /// Writes every PlayerGame in the results, along with its first four PlayerRounds, using
        /// one repository and a single SaveChanges after all chunks.
        /// </summary>
        private void ReconcilePlayerGames(ProcessingResults results_current_directory, IProcessingOptions options)
        {
            // The repository lives only for this call, so nothing queued by ReconcileEntity
            // reaches the database unless the SaveChanges below runs before disposal.
            using (IShowdownRepository db = _serviceProvider.GetService<IContextFactory>().Create())
            {
                List<PlayerGame> playerGamesToProcess = results_current_directory.PlayerGames.Values.ToList();

                db.AutoDetectChangesEnabled = false;

                options.StatusCallback?.Invoke("Updating playergames in database");

                List<Site> sites = playerGamesToProcess.Select(x => x.Game.Site).ToList();
                sites.AddRange(playerGamesToProcess.Select(pg => pg.Player.Site));

                var siteDictionary = sites
                    .Where(x => x != null)
                    .GroupBy(s => s.Key)
                    .Select(y => y.Last())
                    .ToDictionary(z => z.Key, z => z);

                var allDBSites = db.Sites.ToDictionary(x => x.Key, x => x);

                var playerRoundsToProcess = playerGamesToProcess.SelectMany(x => x.PlayerRounds).ToList();
                var playerRoundDictionary = playerRoundsToProcess
                    .GroupBy(x => x.Key)
                    .Select(y => y.Last())
                    .ToDictionary(z => z.Key, z => z);

                //Process Games in chunks
                const int chunkSizePG = 100;
                int lastProgressValue = 0;
                // Number of chunks, rounded up: 250 player games give 2.5, so 3 chunks, and 0
                // player games give 0 chunks, which skips the loop.
                int totalSizePG = (int)(Math.Ceiling((float)(playerGamesToProcess.Count) / (float)chunkSizePG));
                for (int i = 0; i < totalSizePG; i++)
                {
                    // Chunk i covers items i*100 to i*100+99; with 250 items, chunk 2 holds items
                    // 200 to 249.
                    List<PlayerGame> playerGamesChunk = playerGamesToProcess.Skip(i * chunkSizePG).Take(chunkSizePG).ToList();

                    //Get the required database objects
                    List<string> playerGameKeys = playerGamesChunk.Select(pg => pg.Key).ToList();
                    // Only the stored player games whose keys appear in this chunk are loaded,
                    // which keeps the query and dictionary small; a duplicate key among the
                    // returned rows would make ToDictionary throw.
                    var allDBplayerGames = db.PlayerGamesNoTracking.Where(pg => playerGameKeys.Contains(pg.Key)).ToDictionary(z => z.Key, z => z);
                    // Stored rounds are found through their PlayerGameKey but indexed by their own
                    // Key, which is how ReconcileEntity looks each incoming round up.
                    var allDBplayerRounds = db.PlayerGamesNoTracking.SelectMany(pg => pg.PlayerRounds).Where(pr => playerGameKeys.Contains(pr.PlayerGameKey)).ToDictionary(x => x.Key, x => x);

                    Dictionary<string, Game> games = playerGamesChunk
                        .Select(x => x.Game)
                        .ToList()
                        .GroupBy(x => x.Key)
                        .Select(y => y.Last())
                        .ToDictionary(z => z.Key, z => z);

                    List<string> gameKeys = games.Select(x => x.Key).ToList();
                    Dictionary<string, Game> allDBGames =
                        db.GamesNoTracking
                        .Where(x => gameKeys.Contains(x.Key))
                        .ToDictionary(y => y.Key, y => y);
                    List<Game> allDBgamesToUpdate = db.GamesNoTracking
                        .Where(x => gameKeys.Contains(x.Key))
                        .ToList();

                    Dictionary<string, Player> players =
                        playerGamesChunk
                        .Select(x => x.Player)
                        .ToList()
                        .GroupBy(x => x.Key)
                        .Select(y => y.Last())
                        .ToDictionary(z => z.Key, z => z);

                    List<string> playerKeys = players.Select(x => x.Key).ToList();
                    Dictionary<string, Player> allDBPlayers =
                        db.PlayersNoTracking
                        .Where(x => playerKeys.Contains(x.Key))
                        .ToDictionary(y => y.Key, y => y);

                    foreach (PlayerGame pg in playerGamesChunk)
                    {
                        // Only indexes 0 to 3 are reconciled; a player game with fewer than four
                        // rounds throws ArgumentOutOfRangeException here, and rounds past the
                        // fourth are dropped by the Clear below.
                        for (int j = 0; j < 4; j++)
                        {
                            PlayerRound pr = pg.PlayerRounds[j];
                            // Clearing the back-reference lets the round be reconciled as a row of
                            // its own instead of pulling its player game along with it.
                            pr.PlayerGame = null;
                            ReconcileEntity(db, allDBplayerRounds, pr, delegate { }, true);
                        }
                        // With rounds, Game and Player detached, ReconcileEntity deals only with
                        // the player game's own row; the rounds were already handled just above.
                        pg.PlayerRounds.Clear();
                        pg.Game = null;
                        pg.Player = null;
                        ReconcileEntity(db, allDBplayerGames, pg, delegate { }, true);
                    }

                    //Progress
                    if (options.Progress?.Callback != null)
                    {
                        // Percent done before chunk i: with 3 chunks, the values are 0, 33 and 66,
                        // so 100 is never reported inside the loop.
                        int progressValue = i * 100 / totalSizePG;
                        // The callback fires only when the value changes, and lastProgressValue
                        // starts at 0, so the first chunk never reports.
                        if (progressValue != lastProgressValue)
                        {
                            options.Progress.Callback(progressValue);
                            lastProgressValue = progressValue;
                        }
                    }
                }

                //Persist Changes to database
                db.SaveChanges();

                //Reset progress to 0
                options.Progress?.Callback?.Invoke(0);
            }
        }

        /// <summary>
        /// Writes distinct games, then distinct players, and optionally hand histories, each as its
        /// own chunked pass with its own SaveChanges on one shared repository.
        /// </summary>
        private void ReconcilePlayersAndGames(ProcessingResults results_current_directory, IProcessingOptions options)
        {
            using (IShowdownRepository db = _serviceProvider.GetService<IContextFactory>().Create())
            {
                // GroupBy on Key followed by Last keeps the final occurrence of each game, so two
                // player games that share a game yield one entry.
                List<Game> gamesToProcess =
                    results_current_directory
                    .PlayerGames
                    .Values
                    .Select(x => x.Game)
                    .GroupBy(x => x.Key)
                    .Select(y => y.Last())
                    .ToList();
                List<PlayerGame> playerGamesToProcess = results_current_directory.PlayerGames.Values.ToList();
                List<HandHistory> handHistoriesToProcess = results_current_directory.HandHistories.Values.ToList();

                // Players are de-duplicated the same way, keeping the last Player object seen for
                // each key.
                List<Player> playersToProcess = results_current_directory
                    .PlayerGames
                    .Values
                    .Select(x => x.Player)
                    .GroupBy(x => x.Key)
                    .Select(y => y.Last())
                    .ToList();

                db.AutoDetectChangesEnabled = false;

                options.StatusCallback?.Invoke("Updating players, games in database");

                Dictionary<string, Game> games =
                    gamesToProcess
                    .GroupBy(x => x.Key)
                    .Select(y => y.Last())
                    .ToDictionary(z => z.Key, z => z);

                var distinctNewPlayers = playerGamesToProcess
                    .Select(x => x.Player)
                    .ToList()
                    .GroupBy(x => x.Key)
                    .Select(y => y.Last())
                    .ToDictionary(z => z.Key, z => z);

                //Process Games in chunks
                int chunkSize = 25;
                int lastProgressValue = 0;
                // Games go in chunks of 25, so 60 games give 3 chunks of 25, 25 and 10.
                int totalSize = (int)(Math.Ceiling((float)(gamesToProcess.Count) / (float)chunkSize));

                for (int i = 0; i < totalSize; i++)
                {
                    List<Game> gameChunk = gamesToProcess.Skip(i * chunkSize).Take(chunkSize).ToList();

                    //Get the required database objects
                    List<string> gameKeys = gameChunk.Select(pg => pg.Key).ToList();
                    // Stored games for this chunk are loaded by key, giving ReconcileEntity one
                    // dictionary to compare against.
                    var allDBGames = db.GamesNoTracking.Where(g => gameKeys.Contains(g.Key)).ToDictionary(z => z.Key, z => z);

                    foreach (Game g in gameChunk)
                    {
                        // The links to player games, site, buy-in, level and hand histories are
                        // removed so that only the game's own row is reconciled; this changes the
                        // shared Game objects inside the results.
                        g.PlayerGames.Clear();
                        g.Site = null;
                        g.BuyIn = null;
                        g.Level = null;
                        g.HandHistories = null;

                        ReconcileEntity(db, allDBGames, g, delegate { }, true);
                    }

                    //Progress
                    if (options.Progress?.Callback != null)
                    {
                        int progressValue = i * 100 / totalSize;
                        if (progressValue != lastProgressValue)
                        {
                            options.Progress.Callback(progressValue);
                            lastProgressValue = progressValue;
                        }
                    }
                }

                //Persist Changes to database
                db.SaveChanges();

                //Reset progress to 0
                if (options != null)
                {
                    options.Progress?.Callback?.Invoke(0);
                }

                // The game-pass variables are reused for the player pass, with a chunk size of 100
                // and the progress tracking reset.
                chunkSize = 100;
                lastProgressValue = 0;
                totalSize = (int)(Math.Ceiling((float)(playersToProcess.Count) / (float)chunkSize));
                for (int i = 0; i < totalSize; i++)
                {
                    List<Player> playersChunk = playersToProcess.Skip(i * chunkSize).Take(chunkSize).ToList();

                    //Get the required database objects
                    List<string> playerKeys = playersChunk.Select(pg => pg.Key).ToList();
                    // Stored players for this chunk are fetched by key, so ReconcileEntity can
                    // match each incoming player.
                    var existingPlayers = db.PlayersNoTracking.Where(p => playerKeys.Contains(p.Key)).ToDictionary(z => z.Key, z => z);

                    foreach (Player p in playersChunk)
                    {
                        // The Site link is dropped so the player is reconciled without its site
                        // object.
                        p.Site = null;
                        ReconcileEntity(db, existingPlayers, p, delegate { }, true);
                    }

                    //Progress
                    if (options.Progress?.Callback != null)
                    {
                        int progressValue = i * 100 / totalSize;
                        if (progressValue != lastProgressValue)
                        {
                            options.Progress.Callback(progressValue);
                            lastProgressValue = progressValue;
                        }
                    }
                }

                //Persist Changes to database
                db.SaveChanges();

                //Reset progress to 0
                if (options != null)
                {
                    options.Progress?.Callback?.Invoke(0);
                }

                // Hand histories are written only when reprocessing is off; otherwise this pass,
                // and its SaveChanges, is skipped entirely.
                if (!options.ReprocessHandHistories)
                {
                    // hand histories
                    chunkSize = 100;
                    lastProgressValue = 0;
                    totalSize = (int)(Math.Ceiling((float)(handHistoriesToProcess.Count) / (float)chunkSize));
                    for (int i = 0; i < totalSize; i++)
                    {
                        List<HandHistory> hhChunk = handHistoriesToProcess.Skip(i * chunkSize).Take(chunkSize).ToList();

                        //Get the required database objects
                        List<string> gameKeys = hhChunk.Select(x => x.GameKey).ToList();
                        // The query filters on GameKey, which fetches every stored hand history of
                        // the chunk's games, but the dictionary is keyed by each hand history's
                        // own Key for ReconcileEntity.
                        var allDBHandHistories = db.HandHistoriesNoTracking.Where(x => gameKeys.Contains(x.GameKey)).ToDictionary(z => z.Key, z => z);

                        foreach (HandHistory h in hhChunk)
                        {
                            // The Game link is removed so only the hand history row is reconciled.
                            h.Game = null;
                            ReconcileEntity(db, allDBHandHistories, h, delegate { }, true);
                        }

                        //Progress
                        if (options.Progress?.Callback != null)
                        {
                            int progressValue = i * 100 / totalSize;
                            if (progressValue != lastProgressValue)
                            {
                                options.Progress.Callback(progressValue);
                                lastProgressValue = progressValue;
                            }
                        }
                    }

                    //Persist Changes to database
                    db.SaveChanges();

                    //Reset progress to 0
                    if (options != null)
                    {
                        options.Progress?.Callback?.Invoke(0);
                    }
                }
            }
        }
    }
}
