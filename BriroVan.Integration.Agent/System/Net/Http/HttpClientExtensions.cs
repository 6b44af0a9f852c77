using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
    /// <summary>
    /// Extension methods for downloading and uploading with progress reporting
    /// </summary>
    public static class HttpClientExtensions
    {
        /// <summary>
        /// The download async() node.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="requestUri">The request uri.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public static async Task DownloadAsync(this HttpClient client, string requestUri, Stream destination, IProgress<int> progress = null, CancellationToken cancellationToken = default)
        {
            // 81920 bytes matches the default buffer size of Stream.CopyTo and stays below the
            // large object heap threshold.
            int bufferSize = 81920;


            // create a buffer for the downloading process
            byte[] buffer = new byte[bufferSize];

            // total bytes read/downloaded set initially to 0.
            long totalBytes = 0;

            int progressBarUpdateInterval = 0;

            // A missing or unparsable setting leaves the interval at 0; as it is used as a divisor
            // further down, every percentage then counts (an interval of 1).
            _ = int.TryParse(ConfigurationManager.AppSettings["ProgressBarUpdateInterval"], out progressBarUpdateInterval);
            if (progressBarUpdateInterval == 0) progressBarUpdateInterval = 1;


            // the client reads the content asynchronously to return its progress
            // in the client's from the connection resource specified.
            using (HttpResponseMessage response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                // A non-success status throws here, before anything is written to the destination.
                response.EnsureSuccessStatusCode();
                long? contentLength = response.Content.Headers.ContentLength;
                //do this async .. once the size of the file is known and the memory
                //is being allocated to read the content into the client.. move onto the next task
                // for this current process..
                using (Stream download = await response.Content.ReadAsStreamAsync())
                {
                    // start reading the file content into the client
                    int bytesRead = await download.ReadAsync(buffer, 0, bufferSize, cancellationToken);
                    // used so that the process doesnt get viewed as freezing whilst reading large amounts
                    // of content
                    int lastProgress = -1;

                    // Bucket -1 can never match a computed bucket, so the first reportable
                    // percentage is always reported.
                    int currentProgressBarUpdate = 0;
                    int previousProgressBarUpdate = -1;

                    // while there is still content to read... read it.
                    while (bytesRead > 0)
                    {
                        // write whats already been downloaded.
                        await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                        totalBytes += bytesRead;

                        // report back read progress with client obtaining a percentage, comparing it with the totalBytes
                        if (contentLength.HasValue && (int)((totalBytes / (float)contentLength.Value) * 100d) != lastProgress)
                        {
                            // The byte count is divided as a float before scaling, so 40,000 of
                            // 160,000 bytes gives 0.25 * 100 = 25. The cast to int truncates, so
                            // 99.9% shows as 99.
                            int progressPercentage = (int)((totalBytes / (float)contentLength.Value) * 100d);

                            // A value of 100 is never passed to the progress reporter from this
                            // loop, so the caller sees completion only when the returned task
                            // finishes.
                            if (progressPercentage != 100)
                            {
                                // Progress is reported only when the percentage crosses into a new
                                // bucket of ProgressBarUpdateInterval points. With an interval of
                                // 10, reads giving 3%, 7%, 12% and 19% report 3 and 12, because
                                // 3/10 and 7/10 are both bucket 0, and 12/10 and 19/10 are both
                                // bucket 1.
                                currentProgressBarUpdate = progressPercentage / progressBarUpdateInterval;
                                if (currentProgressBarUpdate != previousProgressBarUpdate)  // to avoid multiple updates
                                {
                                    // set progress for total bytes read so far.
                                    progress?.Report(progressPercentage);
                                    previousProgressBarUpdate = currentProgressBarUpdate;
                                }
                            }
                            // so progress isnt reported multiple times, it is checked that it is a given progress
                            // that hasnt been seen / reported to progress during the loop.
                            lastProgress = progressPercentage;
                        }

                        // to keep the loop reading through the content..
                        // once bytesRead reaches 0, the reading and the download
                        // is completed, otherwise it will keep going around in the loop until
                        //the content has been read completely.
                        bytesRead = await download.ReadAsync(buffer, 0, bufferSize, cancellationToken);
                    }
                }
            }
        }


        /// <summary>
        /// The upload multipart async() node.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="requestUri">The request uri.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="checkIn">The check in.</param>
        /// <param name="checkInComment">The check in comment.</param>
        /// <param name="clearCheckOut">The clear check out.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        /// <exception cref="TaskCanceledException"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="IOException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="PathTooLongException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public static async Task<int> UploadMultipartAsync(this HttpClient client, string requestUri, string filePath, bool checkIn, string checkInComment, bool clearCheckOut, IProgress<int> progress = null, CancellationToken cancellationToken = default)
        {
            int statusCode = 0;

            int progressBarUpdateInterval = 0;

            _ = int.TryParse(ConfigurationManager.AppSettings["ProgressBarUpdateInterval"], out progressBarUpdateInterval);
            // A missing or unparsable setting leaves 0, which divides below: every percentage counts.
            if (progressBarUpdateInterval == 0) progressBarUpdateInterval = 1;

            using (MultipartFormDataContent multiContent = new MultipartFormDataContent())
            {
                int lastProgress = -1;
                int currentProgressBarUpdate = 0;
                int previousProgressBarUpdate = -1;

                // create an HttpContent object to get a content  stream resource
                // from
                if (!String.IsNullOrEmpty(filePath))
                {
                    // The file stream is owned by the StreamContent, which in turn is owned by
                    // this wrapper. Disposing multiContent at the end of the using block closes
                    // the file.
                    ProgressableStreamContent progressableStreamContent = new ProgressableStreamContent(
                        new StreamContent(File.OpenRead(filePath)),
                        (sent, total) =>
                        {
                            // Both values are cast to float so the division is not integer
                            // division. A total of 0 makes the ratio non-finite, and casting that
                            // to int gives an undefined percentage.
                            int percentage = (int)(((float)sent / (float)total) * 100d);
                            if (percentage != lastProgress)
                            {
                                if (percentage != 100)
                                {
                                    // This uses the same bucketing as the download: with an
                                    // interval of 25, only the first percentage seen in each of
                                    // 0-24, 25-49, 50-74 and 75-99 is reported.
                                    currentProgressBarUpdate = percentage / progressBarUpdateInterval;
                                    if (currentProgressBarUpdate != previousProgressBarUpdate)  // to avoid multiple updates
                                    {
                                        // set progress for total bytes read so far.
                                        progress?.Report(percentage);
                                        previousProgressBarUpdate = currentProgressBarUpdate;
                                    }

                                }

                                lastProgress = percentage;
                            }
                        });

                    // The part names "File", "CheckInRequested", "CheckInComment" and
                    // "ClearCheckOutRequested" are the form fields the service reads. Renaming any
                    // of them changes the request contract.
                    multiContent.Add(progressableStreamContent, "File", Path.GetFileName(filePath));
                }

                // Boolean.ToString gives "True" or "False", with a capital first letter.
                multiContent.Add(new StringContent(checkIn.ToString()), "CheckInRequested");
                // A null comment is sent as an empty field, so the form always has all three text
                // parts.
                multiContent.Add(new StringContent(checkInComment ?? ""), "CheckInComment");
                multiContent.Add(new StringContent(clearCheckOut.ToString()), "ClearCheckOutRequested");


                // The returned status is passed back as an int, so a failure status is returned to
                // the caller rather than thrown. It stays 0 only if no response object is
                // produced.
                using (var response = await client.PutAsync(requestUri, multiContent, cancellationToken))
                {
                    if (response != null)
                    {
                        statusCode = Convert.ToInt32(response.StatusCode);
                    }
                }
            }

            return statusCode;
        }

        /// <summary>
        /// The progressable stream content.
        /// </summary>
        internal class ProgressableStreamContent : HttpContent
        {
            /// <summary>
            /// Defines the defaultBufferSize.
            /// </summary>
            private const int defaultBufferSize = 81920;

            /// <summary>
            /// Defines the content.
            /// </summary>
            private HttpContent content;

            /// <summary>
            /// Defines the bufferSize.
            /// </summary>
            private int bufferSize;

            /// <summary>
            /// Defines the progress.
            /// </summary>
            private Action<long, long> progress;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProgressableStreamContent"/> class.
            /// </summary>
            /// <param name="content">The content.</param>
            /// <param name="progress">The progress.</param>
            public ProgressableStreamContent(HttpContent content, Action<long, long> progress) : this(content, defaultBufferSize, progress)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ProgressableStreamContent"/> class.
            /// </summary>
            /// <param name="content">The content.</param>
            /// <param name="bufferSize">The bufferSize.</param>
            /// <param name="progress">The progress.</param>
            /// <exception cref="ArgumentNullException">content is null.</exception>
            /// <exception cref="ArgumentOutOfRangeException">bufferSize is less than or equal to 0.</exception>
            public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long> progress)
            {
                if (content == null) { throw new ArgumentNullException(nameof(content)); }

                if (bufferSize <= 0) { throw new ArgumentOutOfRangeException(nameof(bufferSize)); }

                this.content = content;
                this.bufferSize = bufferSize;
                this.progress = progress;

                // The headers of the inner content, such as Content-Type and Content-Length, are
                // copied so the wrapper presents itself to HttpClient exactly like the content it
                // wraps.
                foreach (var header in content.Headers)
                {
                    this.Headers.Add(header.Key, header.Value);
                }
            }

            /// <summary>
            /// Writes the content to the stream, reporting the upload progress.
            /// </summary>
            /// <param name="stream">The stream<see cref="Stream"/>.</param>
            /// <param name="context">The context<see cref="TransportContext"/>.</param>
            /// <returns>The <see cref="Task"/>.</returns>
            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                // The read and write loop uses synchronous Read and Write calls and runs on a pool
                // thread so the caller is not blocked.
                return Task.Run(async () =>
                {
                    var buffer = new Byte[this.bufferSize];
                    // The length comes from the wrapped content's Content-Length. When that header
                    // is absent, size is 0.
                    TryComputeLength(out long size);
                    var uploaded = 0;

                    using (var input = await content.ReadAsStreamAsync())
                    {
                        while (true)
                        {
                            var length = input.Read(buffer, 0, buffer.Length);
                            if (length <= 0) break;

                            // The running count is an int, so it holds up to about 2 GB before
                            // wrapping.
                            uploaded += length;
                            // Progress is reported before the chunk is written, so it runs one
                            // buffer ahead of the bytes actually sent.
                            this.progress?.Invoke(uploaded, size);

                            stream.Write(buffer, 0, length);
                            // Flushing after each chunk pushes the bytes to the request stream as
                            // they are read, so the reported progress follows the real send.
                            stream.Flush();
                        }
                    }
                    stream.Flush();
                });
            }

            /// <summary>
            /// The TryComputeLength.
            /// </summary>
            /// <param name="length">The length<see cref="long"/>.</param>
            /// <returns>The <see cref="bool"/>.</returns>
            protected override bool TryComputeLength(out long length)
            {
                // The method always returns true. A missing header is reported as length 0 instead
                // of falling back to chunked transfer.
                length = content.Headers.ContentLength.GetValueOrDefault();
                return true;
            }

            /// <summary>
            /// The Dispose.
            /// </summary>
            /// <param name="disposing">The disposing<see cref="bool"/>.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The wrapper owns the inner content, and disposing it also releases the file
                    // stream opened for the upload.
                    content.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }
}
