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
        /// <summary>
        /// Adds nothing to the base connect handling, so connected users are not recorded here.
        /// </summary>
        public override Task OnConnectedAsync()
        {
            return base.OnConnectedAsync();
        }

        /// <summary>
        /// Passes the disconnect reason, which may be null, straight through to the base handler.
        /// </summary>
        public override Task OnDisconnectedAsync(Exception exception)
        {
            return base.OnDisconnectedAsync(exception);            
        }
    }
}
