/*
 * Extension methods that return a socket's local or remote endpoint as an IPEndPoint, or null when
 * the endpoint is null or of another type.
 */
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace galverex.Net {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class SocketExtensions {
        public static IPEndPoint GetLocalEndpoint(this Socket socket)
            => socket.LocalEndPoint as IPEndPoint;

        public static IPEndPoint GetRemoteEndpoint(this Socket socket)
            => socket.RemoteEndPoint as IPEndPoint;
    }
}
