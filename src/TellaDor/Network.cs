/*
 * Routes messages inside a single process. Each message type maps to at most one handler, and a
 * client send calls that handler at once with the message wrapped in a NetworkMessage. A message
 * whose type has no handler is dropped without notice. NetIdentityNetMessage carries a network
 * instance id as a message body.
 */
namespace TellaDor.Services.Network
{
    using System;
    using System.Collections.Generic;
    using global::Messages;
    using UnityEngine.Networking;

    public enum NetMessageType : short { INSTRUCTOR_VEHICLE_NETID = 1000 }

    public struct NetworkMessageID { }

    public interface INetworkMessageService
    {
        void RegisterServerMessageHandler(NetMessageType messageType, Action<NetworkMessage> handler);
        void RegisterServerBroadcastOthers<T>(NetMessageType messageType) where T : BaseNetMessage;
        void UnRegisterServerMessageHandler(NetMessageType messageType);
        void ClientSendMessageToServer(NetMessageType messageType, BaseNetMessage message);
    }

    /// <summary>
    /// Messages between the simulators. Server and clients run in this process, so a message a client sends
    /// reaches the handler registered for its type directly, and there are no other clients to broadcast to.
    /// </summary>
    public class NetworkMessageService : INetworkMessageService
    {
        private readonly Dictionary<NetMessageType, Action<NetworkMessage>> _handlers = new Dictionary<NetMessageType, Action<NetworkMessage>>();

        public void RegisterServerMessageHandler(NetMessageType messageType, Action<NetworkMessage> handler)
        {
            // Registering a type again replaces its previous handler.
            _handlers[messageType] = handler;
        }

        public void RegisterServerBroadcastOthers<T>(NetMessageType messageType) where T : BaseNetMessage
        {
        }

        public void UnRegisterServerMessageHandler(NetMessageType messageType)
        {
            // Unregistering a type that has no handler does nothing.
            _handlers.Remove(messageType);
        }

        public void ClientSendMessageToServer(NetMessageType messageType, BaseNetMessage message)
        {
            // The handler runs synchronously inside the send, so anything it throws reaches the
            // sender.
            if (_handlers.TryGetValue(messageType, out var handler))
                handler(new NetworkMessage { message = message });
        }
    }
}

namespace TellaDor.Services.Network.Messages
{
    using UnityEngine.Networking;

    public class NetIdentityNetMessage : global::Messages.BaseNetMessage
    {
        public NetworkInstanceId instanceId;

        public NetIdentityNetMessage(NetworkInstanceId instanceId)
        {
            this.instanceId = instanceId;
        }
    }
}
