/*
 * Contract for a WebSocket client that connects, sends text messages and disconnects, with events
 * reporting connection-state changes and received messages as strings.
 */
using System.Net.WebSockets;

namespace Garvilix.Ms.Generic2.Services
{
    public interface IWebSocketService
    {
        Task ConnectAsync();
        Task SendAsync(string message);
        Task DisconnectAsync();

        event EventHandler OnConnected;
        event EventHandler OnDisconnected;
        event EventHandler OnReconnecting;
        event EventHandler OnDisconnectedConnectionFound;
        event EventHandler<string> OnMessageReceived;
    }
}
