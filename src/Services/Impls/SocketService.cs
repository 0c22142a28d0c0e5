using AutoWrapper.Filters;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System.Security.Cryptography;

namespace Com.Brimedor.Services.Impls
{
    public class SocketService
    {
        /// <summary>
        /// Dictionary key value pair containing Websocket connection Id (key) and User Id (value) 
        /// </summary>
        public Dictionary<string, string> Sockets { get; set; } = new();
    }

    [AutoWrapIgnore]
    public class SocketHub : Hub<ISocketHub>
    {
        private readonly SocketService _socketService;

        public SocketHub(SocketService socketService)
        {
            _socketService = socketService;
        }

        /// <summary>
        /// Records the connection with the user id of its token (NameIdentifier), null without one.
        /// </summary>
        public override Task OnConnectedAsync()
        {
            lock (_socketService.Sockets) _socketService.Sockets[Context.ConnectionId] = Context.UserIdentifier;
            return base.OnConnectedAsync();
        }

        /// <summary>
        /// Passes the disconnect reason, which may be null, straight through to the base handler.
        /// </summary>
        public override Task OnDisconnectedAsync(Exception exception)
        {
            lock (_socketService.Sockets) _socketService.Sockets.Remove(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);            
        }
    }
}
