/*
 * Downloads a list of relative file paths from an HTTP server into a local directory and reports
 * which ones arrived non-empty, and offers a static helper that reads a URL's body as text.
 * DownloadFilesFromServerAsync checks its arguments, clears the shared FileList and awaits
 * DownloadFilesAsync. That method fetches the files one after another, each with its own
 * WebClient, and appends each good destination path to FileList. IsWithinDirectory checks every
 * destination path before anything is deleted or written. The returned list is the FileList
 * instance itself, so a caller that keeps it will see it cleared by the next valid call.
 */
using IXVEVO.Models.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace EvraVel
{
    public class HttpFileRetriever
    {
        /// <summary>
        /// Guards additions to FileList; the downloads of one call are awaited in sequence, so the
        /// lock only matters when calls overlap.
        /// </summary>
        private readonly object _locker = new object();

        public HttpFileRetriever()
        {
            FileList = new List<string>();
        }

        public List<string> FileList { get; private set; }

        /// <summary>
        /// When any argument fails the check, FileList is returned untouched, so an invalid call
        /// hands back the previous call's results rather than an empty list.
        /// </summary>
        public async Task<List<string>> DownloadFilesFromServerAsync(string serverName, string destDir, List<string> downloadFiles)
        {
            if (!string.IsNullOrWhiteSpace(serverName) && !string.IsNullOrWhiteSpace(destDir) && Directory.Exists(destDir) && downloadFiles != null && downloadFiles.Count > 0)
            {
                FileList.Clear();
                await DownloadFilesAsync(serverName, destDir, downloadFiles);
            }

            return FileList;
        }

        /// <summary>
        /// Returns true only when a 200 response with a positive Content-Length yields
        /// non-whitespace text, so a response of unknown length (ContentLength -1) gives false;
        /// exceptions are logged and also give false, because contents is still empty.
        /// </summary>
        public static bool QueryServerForContents(string serverName, out string contents)
        {
            Stream responseStream = null;
            StreamReader uidSR = null;
            contents = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(serverName))
                {
                    var httpWebRequest = HPWebRequestFactory.Create(serverName);

                    if (httpWebRequest != null)
                    {
                        using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                        {
                            if (httpWebResponse.ContentLength > 0 && httpWebResponse.StatusCode == HttpStatusCode.OK)
                            {
                                responseStream = httpWebResponse.GetResponseStream();

                                if (responseStream != null)
                                {
                                    uidSR = new StreamReader(responseStream);
                                    contents = uidSR.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HttpFileRetriever::GetServerDirectoryListing() trying dir:", serverName);
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HttpFileRetriever::GetServerDirectoryListing()", ex.Message);
            }
            finally
            {
                // Disposing the reader also disposes the stream beneath it, so the stream is
                // disposed directly only when no reader was created.
                if (uidSR != null)
                {
                    uidSR.Dispose();
                }
                else if (responseStream != null)
                {
                    responseStream.Dispose();
                }
            }

            return !string.IsNullOrWhiteSpace(contents);
        }

        private async Task DownloadFilesAsync(string serverName, string destDirRoot, IReadOnlyCollection<string> files)
        {
            if (!string.IsNullOrWhiteSpace(serverName) && !string.IsNullOrWhiteSpace(destDirRoot) && files != null && files.Count > 0 && Directory.Exists(destDirRoot))
            {
                foreach (var fileName in files)
                {
                    try // one failure does not blow all the rest up
                    {
                        using (var webClient = new WebClient())
                        {
                            // The URI keeps the name as given, while the local path is lower-cased
                            // with backslashes: Sub/A.TXT is fetched from server/Sub/A.TXT and
                            // saved as destDir\sub\a.txt.
                            var fileUri = serverName + "/" + fileName;
                            var fileNameFixed = fileName.Replace("/", "\\").ToLower(); // we use back SLASHh on this side
                            var destFilepath = Path.Combine(destDirRoot, fileNameFixed);

                            // Names such as ..\x, or absolute names (which Path.Combine returns
                            // unchanged), resolve outside destDirRoot; they are logged and
                            // skipped.
                            if (!IsWithinDirectory(destDirRoot, destFilepath))
                            {
                                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HttpFileRetriever::DownloadFilesAsync() skipping file outside destination:", fileName);
                                continue;
                            }

                            var destFileInfo = new FileInfo(destFilepath);
                            var dirName = destFileInfo.DirectoryName;

                            // The ordinal comparison means a root given with a trailing separator
                            // or different casing still calls CreateDirectory for files placed
                            // directly in the root.
                            if (dirName != null && !dirName.Equals(destDirRoot))
                            {
                                HPOnDemandUtility.CreateDirectory(dirName); // need subdirectory, create it
                            }

                            // The old copy is removed before downloading, so it does not stay at
                            // that path if the new download fails.
                            if (destFileInfo.Exists)
                            {
                                File.Delete(destFilepath);
                            }

                            // Every WebClient gets its own handler subscription, since a new
                            // client is created for each file.
                            webClient.DownloadFileCompleted += DownloadFileCompleted;
                            await webClient.DownloadFileTaskAsync(new Uri(fileUri), destFilepath);

                            // Only files that exist and hold at least one byte are listed; a
                            // zero-length download stays on disk but is not reported.
                            lock (_locker)
                            {
                                var finalFileInfo = new FileInfo(destFilepath);

                                if (finalFileInfo.Exists && finalFileInfo.Length > 0)
                                {
                                    FileList.Add(destFilepath);
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // Logging and moving on lets the remaining files download; the failed file
                        // is simply missing from FileList.
                        HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HttpFileRetriever::DownloadFilesAsync()", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The trailing separator stops a sibling such as C:\dataX from passing as inside C:\data,
        /// and it also rejects C:\data itself. The prefix test ignores case.
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string path)
        {
            var basePath = Path.GetFullPath(baseDir);

            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs when a WebClient finishes; the using block disposes the same client as well.
        /// </summary>
        private static void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            sender.TryDisposeObject(); // just an extra safeguard
        }
    }
}
