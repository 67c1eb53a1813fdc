/*
 * Uploads the .txt files of local directories to an Azure Blob Storage container and tallies the
 * outcome in UploadResults. A caller either uploads a directory at once through UploadDirectory or
 * UploadDirectoryAsync, or queues UploadRequest objects with AddUploadRequest and calls AddTimer
 * so that a timer drains the queue every 30 seconds, with one lowest-priority thread per request.
 * The public directory upload builds a BlobContainerClient from the options' URL and credential.
 * The private overload then lists the files and passes each to UploadFile, either in sequence or
 * on one thread per file. A single lock object guards both the request queue and the shared
 * counters and exception list.
 */
using Azure.Core;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using CommonLibStandard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PokerShowdown_Uploader
{
    /// <summary>
    /// Credential that gives the Azure SDK a fixed access token and expiry, whatever scopes the
    /// request context asks for. It never refreshes anything itself. Because GetToken reads the
    /// public properties on each call, setting AccessToken and ExpiresOn changes what later
    /// requests receive.
    /// </summary>
    public class TokenProvider:TokenCredential
    {
        public string AccessToken { get; set; } = null;
        public DateTimeOffset ExpiresOn { get; set; } = default;
        public TokenProvider(string accessToken, DateTimeOffset expiresOn)
        {
            AccessToken = accessToken;
            ExpiresOn = expiresOn;
        }
        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            return new AccessToken(AccessToken, ExpiresOn);
        }

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // Runs the same synchronous lookup on the thread pool, so the properties are read when
            // that task runs, not when the method is called.
            return new ValueTask<AccessToken>(Task.Run(() => GetToken(requestContext, cancellationToken)));
        }
    }

    public class Uploader : IUploader
    {
        /// <summary>
        /// Period of the request-queue timer in milliseconds: 30 seconds.
        /// </summary>
        private const int timerIntervalMsec = 30000;
        private Timer _timer { get; set; }
        private ICommonLibLogger _logger { get; set; }
        private List<IUploadRequest> _uploadRequests { get; set; } = new List<IUploadRequest>();

        /// <summary>
        /// Guards _uploadRequests and, during uploads, the counters and exception list of the
        /// shared UploadResults. One instance serves every directory this uploader handles.
        /// </summary>
        private object lockObject = new object();

        public Uploader(ICommonLibLogger logger)
        {
            _logger = logger;
        }

        public void AddTimer()
        {
            // A due time of 0 makes the first tick run immediately, then once every
            // timerIntervalMsec.
            _timer = new Timer(TickTimer, null, 0, timerIntervalMsec);
        }

        public void AddUploadRequest(IUploadRequest req)
        {
            // The timer thread swaps this list out under the same lock, so adding without it could
            // lose a request.
            lock(lockObject)
            {
                _uploadRequests.Add(req);
            }
        }
        private void TickTimer(object state) 
        {
            List<IUploadRequest> reqs = new List<IUploadRequest>();
            
            try
            {
                lock (lockObject)
                {
                    if (_uploadRequests.Any())
                    {
                        reqs.AddRange(_uploadRequests);
                        // The list is replaced rather than copied and cleared. The uploads then
                        // run outside the lock, and requests added meanwhile wait in the new list
                        // for the next tick.
                        _uploadRequests = new List<IUploadRequest>();
                    }
                }

                foreach (var req in reqs)
                {
                    // Each queued directory gets its own thread, and the UploadResults it returns
                    // is dropped; errors surface only through the logger. Threads created this way
                    // are foreground by default.
                    Thread t = new Thread(()=>UploadDirectory(req.Directory, req.uploadOptions)) { Priority = ThreadPriority.Lowest };
                    t.Start();
                }
            } catch (Exception ex)
            {
                // Covers only draining the queue and starting threads. An exception thrown inside
                // a started thread does not reach this catch.
                _logger.LogError("Caught Exception in Uploader.TickTimer: "+ex.Message);
            }
        }
        /// <summary>
        /// An exception thrown before the upload finishes, such as from an invalid ContainerUrl or
        /// a missing directory, is only logged, and the returned UploadResults is then the empty
        /// one created first, with zero counts.
        /// </summary>
        public async Task<UploadResults> UploadDirectoryAsync(string localDirectory, UploadOptions options)
        {
            UploadResults uploads = new UploadResults();
            try
            {
                BlobContainerClient containerClient = new BlobContainerClient(
                    new Uri(options.ContainerUrl),
                    options.Credential
                    );

                string txt = string.Format("Uploading Directory: {0}\n", localDirectory);
                options.StatusCallback?.Invoke(txt);
                // Blocks on the private overload. Any exception from it arrives wrapped in an
                // AggregateException, so the catch below logs that wrapper's message.
                uploads = UploadDirectoryAsync(containerClient, localDirectory, options).Result;
                // The directory is deleted only when every file was uploaded, so the files that
                // failed are not lost.
                if (options.DeleteDirectory && uploads.exceptions.Count == 0)
                    Directory.Delete(localDirectory, true);
            }
            catch(Exception e)
            {
                _logger.LogError("Exception: " + e.Message
                    + System.Environment.NewLine +
                            "StackFrame: " + e.StackTrace);
            }
            return uploads;
        }

        /// <summary>
        /// Synchronous entry point, which is also what the timer threads call.
        /// </summary>
        public UploadResults UploadDirectory(string localDirectory, UploadOptions options)
        {
            return UploadDirectoryAsync(localDirectory, options).Result;
        }

        /// <summary>
        /// Lists the *.txt files, recursively when IncludeSubdirectories is set. ToList fixes the
        /// count before any upload starts, and progress is reported as 0 both at the start and at
        /// the end.
        /// </summary>
        private async Task<UploadResults> UploadDirectoryAsync(BlobContainerClient containerClient, string localDirectory, UploadOptions uploadOptions)
        {
            UploadResults results = new UploadResults();
            var fileList = Directory.EnumerateFiles(localDirectory, "*.txt", uploadOptions.IncludeSubdirectories ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly).ToList();
            var num_files = fileList.Count();
            // Set before any upload because UploadFile divides by it to compute percent done. With
            // no files the loop never runs, so that division is never reached.
            results.total_number_files = num_files;
            uploadOptions.ProgressCallback?.Invoke(0);

            string txt;

            int threadCount = 0;
            // Sized to the file count but filled only in parallel mode. In that mode every file
            // gets a thread, so every slot is set before the join loop reads it.
            var uploadThreads = new Thread[fileList.Count];

            foreach (var file in fileList)
            {
                if(uploadOptions.UseParallelUploads)
                {
                    // In parallel mode this message is sent once per file, each time giving the
                    // total file count as the number of tasks.
                    txt = string.Format("Uploading files in {0} concurrently ({1} tasks)", Path.GetDirectoryName(file), num_files);
                    _logger.LogInformation(txt);
                    uploadOptions.StatusCallback?.Invoke(txt);
                    
                    // Each file gets its own background thread. All of them share the same results
                    // object, whose counters and exceptions are updated under lockObject.
                    Thread t = new Thread(() =>
                    {
                        var fileResults = UploadFile(containerClient, results, file, uploadOptions);
                        lock (lockObject)
                            results.exceptions.AddRange(fileResults.exceptions);
                    });
                    // Background threads would not keep the process alive, but the join loop below
                    // waits for them anyway.
                    t.IsBackground = true;
                    uploadThreads[threadCount++] = t;
                    t.Start();
                }
                else
                {
                    txt = "Uploading file " + file;
                    _logger.LogInformation(txt);
                    uploadOptions.StatusCallback?.Invoke(txt);
                    // Sequential path: each upload finishes before the next starts, and no other
                    // thread of this call touches results.exceptions, so no lock is taken here.
                    var fileResults = UploadFile(containerClient, results, file, uploadOptions);
                    results.exceptions.AddRange(fileResults.exceptions);
                }
            }
            if (uploadOptions.UseParallelUploads)
            {
                foreach(var t in uploadThreads)
                {
                    // Waiting for every file thread makes results complete before returning, and
                    // before the caller may delete the directory.
                    t.Join();
                }
            }

            uploadOptions.ProgressCallback?.Invoke(0);
            uploadOptions.StatusCallback?.Invoke(string.Empty);
            return results;
        }

        /// <summary>
        /// Uploads one file to a blob named by the source prefix and the file name, with overwrite
        /// set, so a repeat upload replaces the blob. The success is counted both in the caller's
        /// directory results and in the returned per-file results, whose exceptions the caller
        /// merges.
        /// </summary>
        public UploadResults UploadFile(BlobContainerClient containerClient, UploadResults results_current_directory, string file, UploadOptions uploadOptions)
        {
            UploadResults fileResults = new UploadResults();

            // The stream is opened inside the try, so a file that cannot be opened is recorded in
            // fileResults too.
            try
            {
              using (FileStream uploadFileStream = File.OpenRead(file))
                {
                    string pokerSite = Utility.GetFileSource(file);
                    // A file whose source cannot be determined is still uploaded, under a fixed
                    // fallback prefix.
                    if (string.IsNullOrEmpty(pokerSite))
                        pokerSite = "UNKNOWNSOURCE";
                    string fileName = Path.GetFileName(file);
                    var hash = Utility.GetFileHash(file);
                    if(uploadOptions.AppendHashToFilename)
                        fileName=Path.GetFileNameWithoutExtension(fileName) + "_" + hash + ".txt";

                    string blobname = pokerSite + "/" + fileName;
                    containerClient.GetBlobClient(blobname).Upload(uploadFileStream, overwrite: true);
                    lock (lockObject)
                    {
                        results_current_directory.number_files_uploaded++;
                        fileResults.number_files_uploaded++;
                        if (uploadOptions!=null && uploadOptions.ProgressCallback != null)
                        {
                            // Integer percentage: for example, 3 of 8 files gives 300 / 8 = 37.
                            // After the last file, 8 of 8 gives 100, which is reported as 0.
                            int percent_done = results_current_directory.number_files_uploaded * 100 / results_current_directory.total_number_files;
                            if (percent_done >= 100)
                                percent_done = 0;
                            uploadOptions.ProgressCallback(percent_done);
                        }
                    }
                    return fileResults;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception caught in Uploader::UploadFile\nFile {0}\nException: {1}\nStack trace {2}\n\n", file, ex.Message, ex.StackTrace);
                _logger.LogError(msg);
                // The log text, including the file path and stack trace, becomes the recorded
                // exception's message.
                fileResults.exceptions.Add(new FileProcessingException(msg, file, 0));
            }

            return fileResults;
        }
    }
    /// <summary>
    /// Settings for one upload run. Uploader reads the container URL, credential, delete,
    /// hash-suffix, parallel and subdirectory flags and the two callbacks; the bucket, queue, key
    /// and token-timing settings are not read by Uploader.
    /// </summary>
    public class UploadOptions
    {
        public string BucketName { get; set; }
        public string SQSQueue { get; set; }
        public bool QueueForUpload { get; set; } = false;
        public List<string> S3Keys { get; set; } = new List<string>();
        public bool DeleteDirectory { get; set; } = false;
        public int NumberFilesPerSqsMessage { get; set; }
        public bool AppendHashToFilename { get; set; } = true;

        public TokenCredential Credential { get; set; }
        public string ContainerUrl { get; set; }
        public int TempTokenTimeoutSeconds { get; set; } = 7200;

        public DateTimeOffset TokenExpire { get; set; }

        public bool UseParallelUploads { get; set; } = false;
        public bool IncludeSubdirectories { get; set; } = false;
        /// <summary>
        /// In parallel mode ProgressCallback runs on the upload threads, under the uploader's lock.
        /// StatusCallback runs on whichever thread is running the directory upload.
        /// </summary>
        public Action<int> ProgressCallback { get; set; } = null;
        public Action<string> StatusCallback { get; set; } = null;
    }

    /// <summary>
    /// Pairs a directory with its options while it waits in the uploader's timer queue.
    /// </summary>
    public class UploadRequest :IUploadRequest
    {
        public UploadOptions uploadOptions { get; set; }
        public string Directory { get; set; }

        public UploadRequest(string directory, UploadOptions options)
        {
            Directory = directory;
            uploadOptions = options;
        }
    }

    /// <summary>
    /// Counters and exceptions for a run. Uploader itself sets only total_number_files,
    /// number_files_uploaded and exceptions; the rest are summed and printed. The fields have no
    /// locking of their own, so concurrent writers must share one lock, as Uploader does.
    /// </summary>
    public class UploadResults
    {
        public List<Exception> exceptions;
        public TimeSpan processing_time;

        public int number_directories;
        public int total_number_files;
        public int number_showdown_inserts;
        public int number_showdown_updates;
        public int number_hand_history_inserts;
        public int number_hand_history_updates;
        public int number_cumulative_stat_inserts;
        public int number_cumulative_stat_updates;
        public int number_processable_games;
        public int duplicate_games;
        public int number_games_processed;
        public int total_number_games;
        public float games_per_second;
        public int number_files_processed;
        public int number_files_moved;
        public int number_files_uploaded;

        public UploadResults()
        {
            exceptions = new List<Exception>();
            number_directories = 0;
            total_number_files = 0;
            number_processable_games = 0;
            number_showdown_inserts = 0;
            number_showdown_updates = 0;
            number_hand_history_inserts = 0;
            number_hand_history_updates = 0;
            duplicate_games = 0;
            number_games_processed = 0;
            total_number_games = 0;
            games_per_second = 0.0f;
            number_files_processed = 0;
            number_files_moved = 0;
            number_files_uploaded = 0;
        }

        public int number_inserts { get; set; }
        public int number_updates { get; set; }
        public int number_player_inserts { get; set; }
        public int number_player_updates { get; set; }

        /// <summary>
        /// Adds each listed counter and all exceptions of rhs into this instance, leaving rhs
        /// unchanged. games_per_second is summed as well, and ToString recomputes it whenever
        /// processing_time is nonzero.
        /// </summary>
        public void AccumulateResults(UploadResults rhs)
        {
            exceptions.AddRange(rhs.exceptions);
            this.processing_time += rhs.processing_time;
            this.number_directories += rhs.number_directories;
            this.total_number_files += rhs.total_number_files;
            
            this.number_showdown_inserts += rhs.number_showdown_inserts;
            this.number_showdown_updates += rhs.number_showdown_updates;
            this.number_player_inserts += rhs.number_player_inserts;
            this.number_player_updates += rhs.number_player_updates;
            this.number_hand_history_inserts += rhs.number_hand_history_inserts;
            this.number_hand_history_updates += rhs.number_hand_history_updates;
            this.number_cumulative_stat_inserts += rhs.number_cumulative_stat_inserts;
            this.number_cumulative_stat_updates += rhs.number_cumulative_stat_updates;
            this.number_processable_games += rhs.number_processable_games;
            this.duplicate_games += rhs.duplicate_games;
            this.number_games_processed += rhs.number_games_processed;
            this.total_number_games += rhs.total_number_games;
            this.games_per_second += rhs.games_per_second;
            this.number_files_processed += rhs.number_files_processed;
            this.number_files_moved += rhs.number_files_moved;
            this.number_files_uploaded += rhs.number_files_uploaded;
        }

        /// <summary>
        /// Mutates and returns lhs, so a + b changes a itself, and a += b accumulates into a.
        /// </summary>
        public static UploadResults operator +(UploadResults lhs, UploadResults rhs)
        {
            lhs.AccumulateResults(rhs);
            return lhs;
        }

        public string ToString(bool includeExceptionDetails = false)
        {
            StringBuilder sb = new StringBuilder();
            if (processing_time != TimeSpan.Zero)
                games_per_second = number_processable_games / (float)processing_time.TotalSeconds;
            // Arguments {0} and {1} are the minute and second parts and {4} is the whole hours: 1
            // hour 5 minutes 7 seconds prints as "1 hours, 05 minutes, 07 seconds".
            sb.AppendFormat("Processing Time: {4} hours, {0:00} minutes, {1:00} seconds, for {2} processable games ({3} games/sec)\n", this.processing_time.Minutes, this.processing_time.Seconds, this.number_processable_games, this.games_per_second, (int)this.processing_time.TotalHours);
            sb.AppendFormat("Number Files Processed: {0}\n", this.number_files_processed);
            sb.AppendFormat("Number Files Moved: {0}\n", this.number_files_moved);
            sb.AppendFormat("Number Files Uploaded: {0}\n", this.number_files_uploaded);
            sb.AppendFormat("Number Processable Games Found: {0}\n", this.number_processable_games);
            sb.AppendFormat("Number Showdowns Added: {0}\n", this.number_showdown_inserts);
            sb.AppendFormat("Number Showdowns Updated: {0}\n", this.number_showdown_updates);
            sb.AppendFormat("Number HandHistories Added: {0}\n", this.number_hand_history_inserts);
            sb.AppendFormat("Number HandHistories Updated: {0}\n", this.number_hand_history_updates);
            sb.AppendFormat("Number CumulativeStats Added: {0}\n", this.number_cumulative_stat_inserts);
            sb.AppendFormat("Number CumulativeStats Updated: {0}\n", this.number_cumulative_stat_updates);
            sb.AppendFormat("Number Exceptions: {0} (If there were exceptions, and hand histories are being uploaded, issues may be fixed soon)\n", this.exceptions.Count);
            if(exceptions.Count > 0)
            {
                sb.AppendFormat("*If there were exceptions, and hand histories are being uploaded, check back soon issues may be fixed");
            }
            // Exception messages, one per line, are added only on request; otherwise only their
            // count appears.
            if(includeExceptionDetails)
            {
                foreach(var ex in exceptions)
                {
                    sb.AppendLine(ex.Message);
                }
            }
            return sb.ToString();
        }
    }

    public interface IUploadRequest
    {
        UploadOptions uploadOptions { get; set; }
        string Directory { get ; set; }
    }
    
    /// <summary>
    /// Contract for the uploader: direct directory or file uploads, plus the queue-and-timer path.
    /// </summary>
    public interface IUploader
    {
        Task<UploadResults> UploadDirectoryAsync(string localDirectory, UploadOptions options);
        UploadResults UploadDirectory(string localDirectory, UploadOptions options);
        UploadResults UploadFile(BlobContainerClient containerClient, UploadResults results_current_directory, string file, UploadOptions uploadOptions);
        void AddUploadRequest(IUploadRequest req);
        void AddTimer();
    }
}
