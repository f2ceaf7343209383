/*
 * Web helpers of the app: the update server picked by the app's language (PathManagerVariables), a file
 * download with progress in percent, and the full text of an exception chain for the event log.
 */
using ObreFen.Common;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
    public static class WebPathManager
    {
        /// <summary>
        /// Any current language whose two-letter code is not "ru" gets the other update server.
        /// </summary>
        public static string GetBaseUpdateUrl() => LanguageManager.Instance.CurrentLanguage.TwoLetterISOLanguageName == "ru"
            ? PathManagerVariables.UpdateBaseUrlRu
            : PathManagerVariables.UpdateBaseUrlOther;
    }

    /// <summary>
    /// Ok stays false unless the download completes; Message is set only on failure.
    /// </summary>
    public class DownloadFileResult
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
    }

    public static class HttpClientExtensions
    {
        /// <summary>
        /// Never throws. Every failure, including cancellation through the token, comes back as a
        /// result with Ok false. ResponseHeadersRead lets the body stream to disk in 80 KB reads
        /// instead of being buffered first.
        /// </summary>
        public static async Task<DownloadFileResult> DownloadFileAsync(string filePath, string url, IProgress<float> progress, CancellationToken cancellationToken)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // For example "404 Not Found"; the target file is not created in this
                        // case.
                        return new DownloadFileResult { Message = $"{(int)response.StatusCode} {response.ReasonPhrase}" };
                    }
                    var total = response.Content.Headers.ContentLength;
                    using (var source = await response.Content.ReadAsStreamAsync(cancellationToken))
                    using (var target = File.Create(filePath))
                    {
                        var buffer = new byte[81920];
                        long received = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, cancellationToken);
                            received += read;
                            // Progress needs a positive Content-Length: 40960 of 81920 bytes
                            // reports 50.
                            if (total > 0)
                            {
                                progress?.Report(received * 100f / total.Value);
                            }
                        }
                    }
                }
                // Reports 100 even when the length was unknown and nothing was reported before.
                progress?.Report(100);
                return new DownloadFileResult { Ok = true };
            }
            catch (Exception ex)
            {
                // A file already created at filePath keeps whatever was written before the
                // failure.
                return new DownloadFileResult { Message = ex.Message };
            }
        }
    }

    public static class ExceptionMessageHelper
    {
        /// <summary>
        /// Follows InnerException from the outermost exception inward, writing type, message and
        /// stack trace for each. A null stack trace adds an empty line.
        /// </summary>
        public static string GetFullExceptionMessageWithStackTrace(Exception exception)
        {
            var text = new StringBuilder();
            for (var ex = exception; ex != null; ex = ex.InnerException)
            {
                text.AppendLine($"{ex.GetType().FullName}: {ex.Message}").AppendLine(ex.StackTrace);
            }
            return text.ToString();
        }
    }
}
