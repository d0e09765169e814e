/*
 * Extension methods for NetworkStream. ReadAllAsync collects incoming bytes into one array,
 * WriteAllAsync writes a whole buffer and then flushes, and GetSocket exposes the stream's
 * underlying Socket through reflection. The property lookup that GetSocket needs is done once, in
 * a static field, and every GetSocket call reuses it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using galverex.Threading.Tasks;

namespace galverex.Net {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class NetworkStreamExtensions {
        /// <summary>
        /// The property is looked up once for the type. The flags include non-public, so the lookup
        /// finds the Socket property whatever its visibility.
        /// </summary>
        private static readonly PropertyInfo _socketPropertyInfo = typeof(NetworkStream).GetProperty("Socket",
                                                                                                     BindingFlags
                                                                                                        .NonPublic |
                                                                                                     BindingFlags
                                                                                                        .Instance |
                                                                                                     BindingFlags
                                                                                                        .Public);

        /// <summary>
        /// This overload reads with isServerSocketStream false, so the first ReadAsync waits until
        /// data arrives.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task<byte[]> ReadAllAsync(this NetworkStream stream,
                                                System.Threading.CancellationToken cancellationToken = default)
            => stream.ReadAllAsync(false, cancellationToken);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<byte[]> ReadAllAsync(this NetworkStream stream, bool isServerSocketStream,
                                                      System.Threading.CancellationToken cancellationToken = default) {
            using var ms = new MemoryStream();
            // Data is read in chunks of at most 1024 bytes; a 3000-byte burst may arrive as reads
            // of 1024, 1024 and 952 bytes.
            var buffer = new byte[1024];
            int read;
            // With isServerSocketStream set, nothing is read unless data is already buffered, so
            // an idle stream yields an empty array at once. Reading stops when a read returns 0 or
            // when no more data is buffered after a chunk, so one call returns what has arrived so
            // far.
            while ((!isServerSocketStream || stream.DataAvailable) && (
                       read = await stream.ReadAsync(buffer,
                                                     0,
                                                     buffer.Length,
                                                     cancellationToken)
                                          .ConfigureAwait(false)) > 0) {
                ms.Write(buffer, 0, read);
                if (!stream.DataAvailable) {
                    break;
                }
            }

            return ms.ToArray();
        }

        /// <summary>
        /// The flush is chained through Then after the write task, so flushing follows the write.
        /// data must not be null, because its Length is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task WriteAllAsync(this NetworkStream stream, byte[] data,
                                         System.Threading.CancellationToken cancellationToken = default)
            => stream.WriteAsync(data, 0, data.Length, cancellationToken).Then(_ => stream.FlushAsync(cancellationToken));

        /// <summary>
        /// Reads the stream's Socket property through the cached PropertyInfo and casts the value
        /// to Socket.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Socket GetSocket(this NetworkStream stream)
            => (Socket)_socketPropertyInfo.GetValue(stream);
    }
}
