/*
 * Keeps local disk copies of remote preview pictures and maps each preview address to a downloaded
 * file in a folder under the user's temp path. Callers ask GetImageLocalPath: a known file that
 * still exists is returned at once, otherwise the item is queued, an empty string is returned and
 * the result comes later through DownloadStatus. Queued items are handled by a chain of
 * StartImageDownLoadFromQueue passes, and a lock-guarded flag lets only one chain run. Each pass
 * takes one item, and when the queue drains the map is written to a text file that GetData reads
 * back on the first pass.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using MessengerNotification.Utilities;

namespace MessengerNotification.DataModel
{
    public class ImageDownloadModel : IDisposable
    {
        /// <summary>
        /// True while a chain of passes is running; it is read and written under
        /// _objImageDownloadLock so that only one chain exists at a time.
        /// </summary>
        bool _isAlreadyImageDownloading;
        private readonly object _objImageDownloadLock = new object();
        private readonly string keyFileToStoreImageData = "keyFileToStoreImageData";
        private CancellationTokenSource cts;
        public delegate void ProfileDownloadStatusEvent(Object status);
        public event ProfileDownloadStatusEvent DownloadStatus;
        private readonly string tempFolderPath;
        /// <summary>
        /// Maps preview address to local file path. It stays null until the first pass loads it
        /// from disk, so every lookup before that queues the item.
        /// </summary>
        private ConcurrentDictionary<string, string> _dataCollection;
        /// <summary>
        /// Items waiting for a pass. The same address can be queued more than once; the later copy
        /// is then answered from the map by IsAlreadyAvailable.
        /// </summary>
        private readonly ConcurrentQueue<ImageData> _queueDataCollection;

        public ImageDownloadModel()
        {
            _queueDataCollection = new ConcurrentQueue<ImageData>();
            tempFolderPath = Path.Combine(Path.GetTempPath(), "MessengerNotification");
        }

        public string GetImageLocalPath(ImageData data)
        {
            string localPath = string.Empty;
            try
            {
                // Until the map is loaded, or for an address not seen yet, the picture is queued
                // and an empty string is returned; the caller gets the path from DownloadStatus.
                if (_dataCollection == null || !_dataCollection.ContainsKey(data.PreviewURL))
                {
                    AddToQueue(data);
                }
                else
                {
                    _dataCollection.TryGetValue(data.PreviewURL, out localPath);
                    // A mapped file that was deleted from disk counts as unknown: its entry is
                    // dropped and the picture is fetched again.
                    if (!File.Exists(localPath))
                    {
                        _dataCollection.TryRemove(data.PreviewURL, out localPath);
                        localPath = string.Empty;
                        AddToQueue(data);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("GetImageLocalPath() EX = " + ex.Message + ex.StackTrace,
                    FileLogger.LogType.Error);
            }

            return localPath;
        }

        private void AddToQueue(ImageData data)
        {
            _queueDataCollection.Enqueue(data);
            // Every enqueue starts a task, but StartImageDownload lets only one chain run, so most
            // of these tasks return at once and the running chain picks up the item.
            Task.Factory.StartNew(() => { StartImageDownload(); });
        }

        private void StartImageDownload()
        {
            try
            {
                lock (_objImageDownloadLock)
                {
                    if (!_isAlreadyImageDownloading)
                    {
                        _isAlreadyImageDownloading = true;
                        // The call is async void, so it returns at its first await and the lock is
                        // released while the pass carries on.
                        StartImageDownLoadFromQueue();
                    }
                }
            }
            catch(Exception ex)
            {
                cts?.Cancel();
                _isAlreadyImageDownloading = false;
                FileLogger.logMessage("StartImageDownload() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private async void StartImageDownLoadFromQueue()
        {
            
            try
            {
                if (_dataCollection == null)
                {
                    _dataCollection = await GetData();
                }

                // One source for every pass, so a Dispose also stops the passes still to come.
                cts = cts ?? new CancellationTokenSource();

                // One item per pass; an empty queue leaves data null and the pass goes straight to
                // the finally block.
                _queueDataCollection.TryDequeue(out var data);
                var previewUrl = data?.PreviewURL;
                try
                {
                    if (data != null && !IsAlreadyAvailable(data))
                    {
                        // The loop runs at most once. It ends at the break or at the thrown
                        // cancellation, which lands in the catch below and skips this picture.
                        while (true)
                        {
                            if (cts.IsCancellationRequested)
                            {
                                throw new Exception("IsCancellationRequested");
                            }

                            // Addresses that are not http or https are skipped with no download
                            // and no event.
                            if (previewUrl.StartsWith("http://") || previewUrl.StartsWith("https://"))
                            {
                                await Task.Delay(100);
                                using (WebClient client = new WebClient())
                                {
                                    Uri uriResult = new Uri(data.PreviewURL, UriKind.RelativeOrAbsolute);
                                    // Loads the picture from its address to check that it is an
                                    // image before the file is downloaded.
                                    if (IsValidImage(uriResult))
                                    {
                                        if (!Directory.Exists(tempFolderPath))
                                        {
                                            Directory.CreateDirectory(tempFolderPath);
                                        }

                                        // Each download gets a fresh GUID file name with a .png
                                        // extension, whatever the picture's real format.
                                        string localPath = tempFolderPath + "\\" + Guid.NewGuid() + ".png";
                                        await client.DownloadFileTaskAsync(uriResult, localPath);
                                        if (File.Exists(localPath))
                                        {
                                            // The entry is recorded only once the file is on disk,
                                            // so a failed download leaves no entry and the next
                                            // request queues the picture again.
                                            _dataCollection[data.PreviewURL] = localPath;
                                            data.LocalPath = localPath;
                                            DownloadStatus?.Invoke(data);
                                        }
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.logMessage("StartImageDownLoadFromQueue() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
                }
                finally
                {
                    // Checked and cleared under the lock that StartImageDownload takes, so a
                    // picture queued meanwhile is either taken by this pass or starts a new one.
                    lock (_objImageDownloadLock)
                    {
                        if (_queueDataCollection.Count > 0)
                        {
                            // Runs the next pass while still inside this lock; Monitor locks are
                            // reentrant, so the lock that pass takes on the same thread does not
                            // block.
                            StartImageDownLoadFromQueue();
                        }
                        else
                        {
                            _isAlreadyImageDownloading = false;
                            // The map is written only when the queue is empty, so entries added
                            // during a run reach the file only after the run ends.
                            SaveData();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("StartImageDownLoadFromQueue() OuterEX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        private bool IsValidImage(Uri file)
        {
            try
            {
                // Width and Height both zero is treated as not an image. Formats BitmapImage
                // cannot decode throw NotSupportedException and also count as invalid; other
                // exceptions go up to the pass and are logged there.
                BitmapImage image = new BitmapImage(file);
                if (image.Width == 0 && image.Height == 0)
                {
                    return false;
                }
            }
            catch (NotSupportedException)
            {
                return false;
            }

            return true;
        }

        private bool IsAlreadyAvailable(ImageData data)
        {
            try
            {
                // Handles repeated requests: an existing file is reported through DownloadStatus
                // and the download is skipped, while a missing file has its entry removed so the
                // picture is downloaded again.
                if (_dataCollection.ContainsKey(data.PreviewURL))
                {
                    _dataCollection.TryGetValue(data.PreviewURL, out string localPath);
                    data.LocalPath = localPath;
                    if (File.Exists(data.LocalPath))
                    {
                        DownloadStatus?.Invoke(data);
                        return true;
                    }

                    _dataCollection.TryRemove(data.PreviewURL, out _);
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("StartImageDownload() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }

            return false;
        }

        private void SaveData()
        {
            try
            {
                // Overwrites the whole file with one "address path" pair per line. If the folder
                // was never created, the writer throws and the error is only logged.
                using (StreamWriter stream = new StreamWriter(tempFolderPath + "\\" + keyFileToStoreImageData))
                {
                    foreach (var keyValuePair in _dataCollection)
                    {
                        stream.WriteLine("{0} {1}", keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("SaveData() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }
        }

        /// <summary>
        /// Declared async but never awaits, so it reads the file synchronously on the calling
        /// thread.
        /// </summary>
        private async Task<ConcurrentDictionary<string, string>> GetData()
        {
            ConcurrentDictionary<string, string> dataCollection = new ConcurrentDictionary<string, string>();
            try
            {
                string savedDat = tempFolderPath + "\\" + keyFileToStoreImageData;
                if (Directory.Exists(tempFolderPath) && File.Exists(savedDat))
                {
                    using (StreamReader sr = new StreamReader(savedDat))
                    {
                        while (!sr.EndOfStream)
                        {
                            var data = sr.ReadLine();
                            if (data != null)
                            {
                                // Splitting at the first space only keeps any spaces in the path:
                                // the line "K V1 V2" gives key "K" and value "V1 V2". A line with
                                // no space has no second part, so kv[1] throws, the rest of the
                                // file is skipped and the entries read so far are kept.
                                string[] kv = data.Split(new[] { ' ' }, 2);
                                dataCollection[kv[0]] = kv[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.logMessage("GetData() EX = " + ex.Message + ex.StackTrace, FileLogger.LogType.Error);
            }

            return dataCollection;
        }

        public void Dispose()
        {
            // Cancels the shared source. A pass already downloading finishes its file, because the
            // token is checked only before a download starts; later passes stop at that check.
            cts?.Cancel();
        }
    }
}
