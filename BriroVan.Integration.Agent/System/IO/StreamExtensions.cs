using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace System.IO
{
    /// <summary>
    /// Extension methods for copying streams with progress reporting
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Downloads stream content to a destination stream
        /// </summary>
        /// <param name="source">The source stream content</param>
        /// <param name="destination">The destination stream content</param>
        /// <param name="bufferSize">The size of the download buffer</param>
        /// <param name="progress">The progress completed so far of the download</param>
        /// <param name="cancellationToken">A cancellation token to cancel the download process</param>
        /// <returns> A task</returns>
        /// <exception cref="ArgumentNullException"> source and/or destination are null</exception>
        /// <exception cref="ArgumentException"> source is not readable and/or  destination is not writeable</exception>
        /// <exception cref="ArgumentOutOfRangeException"> buffer size is less than 0</exception>
        public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long> progress = null, CancellationToken cancellationToken = default)
        {
            // validate the parameters
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // All arguments are checked before the buffer is allocated, so invalid input throws
            // before anything is read or written.
            if (!source.CanRead)
            {
                throw new ArgumentException(@"Has to be readable", nameof(source));
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (!destination.CanWrite)
            {
                throw new ArgumentException(@"Has to be writable", nameof(destination));
            }

            // A size of 0 passes this check. The zero-length buffer then makes the first read
            // return 0, and nothing is copied.
            if (bufferSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bufferSize));
            }

            // create a buffer for the downloading process
            byte[] buffer = new byte[bufferSize];

            // total bytes read/downloaded set initially to 0.
            long totalBytesRead = 0;

            // get and store total bytes to customise progress and download the content to the location
            // given
            int bytesRead;
            // A read result of 0 marks the end of the source stream. ConfigureAwait(false) keeps
            // the continuations off the Windows Forms UI context.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
            {
                // write whats already been downloaded.
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);

                // The running total is a long, so streams larger than 2 GB are counted correctly.
                // Progress reports bytes copied, not a percentage.
                totalBytesRead += bytesRead;

                // set progress for total bytes read so far.
                progress?.Report(totalBytesRead);
            }
        }
    }
}
