// Plain stand-ins for BepInEx, R2API, Unity with UNet, Risk of Rain 2 and MMHOOK, not served here.
using System;
using System.Collections.Generic;
using System.IO;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Hooks = On.RoR2.CharacterMasterNotificationQueue;
using TransformationType = RoR2.CharacterMasterNotificationQueue.TransformationType;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
    }

    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid)
        {
        }
    }
}

namespace R2API.Utils
{
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules)
        {
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}

namespace R2API.Networking
{
    public enum NetworkDestination
    {
        Clients
    }

    public static class NetworkingAPI
    {
        private static readonly List<Type> MessageTypes = new List<Type>();
        private static readonly Queue<byte[]> SentToClients = new Queue<byte[]>();

        public static void RegisterMessageType<T>() => MessageTypes.Add(typeof(T));

        /// <summary>
        /// Writes the message's registration index ahead of its data and queues the bytes for
        /// ReceiveAsClient, ignoring destination, unlike R2API, which sends over the network.
        /// </summary>
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            var writer = new NetworkWriter();
            writer.Write(MessageTypes.IndexOf(message.GetType()));
            message.Serialize(writer);
            SentToClients.Enqueue(((MemoryStream)writer.BaseStream).ToArray());
        }

        // The clients' side, in this process
        public static void ReceiveAsClient()
        {
            for (var count = SentToClients.Count; count > 0; count--)
            {
                var reader = new NetworkReader(SentToClients.Dequeue());
                var message = (INetMessage)Activator.CreateInstance(MessageTypes[reader.ReadInt32()]);
                message.Deserialize(reader);
                message.OnReceived();
            }
        }
    }
}

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Only a null check here, whereas Unity's conversion also gives false for a destroyed
        /// object.
        /// </summary>
        public static implicit operator bool(Object value) => value != null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(component => component is T);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }
}

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        public uint Value;
    }

    public static class NetworkServer
    {
        /// <summary>
        /// A settable field here so code can switch roles, unlike UNet, where this is a read-only
        /// property.
        /// </summary>
        public static bool active;
    }

    public class NetworkIdentity : Component
    {
        internal static readonly List<NetworkIdentity> Spawned = new List<NetworkIdentity>();

        public NetworkIdentity() => Spawned.Add(this);

        /// <summary>
        /// Ids follow construction order starting at 1 and exist without spawning, unlike UNet,
        /// where netId stays empty until the object is spawned.
        /// </summary>
        public NetworkInstanceId netId => new NetworkInstanceId { Value = (uint)Spawned.IndexOf(this) + 1 };
    }

    public class NetworkWriter : BinaryWriter
    {
        public NetworkWriter() : base(new MemoryStream())
        {
        }

        public void Write(NetworkInstanceId value) => Write(value.Value);
    }

    public class NetworkReader : BinaryReader
    {
        public NetworkReader(byte[] data) : base(new MemoryStream(data))
        {
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId { Value = ReadUInt32() };
    }
}

namespace RoR2
{
    public enum ItemIndex
    {
    }

    public enum EquipmentIndex
    {
    }

    public class CharacterMaster : MonoBehaviour
    {
    }

    public static class Util
    {
        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) => NetworkIdentity.Spawned.Find(identity => identity.netId.Value == networkInstanceId.Value)?.gameObject;
    }

    public class CharacterMasterNotificationQueue : MonoBehaviour
    {
        public enum TransformationType
        {
            Default,
            ContagiousVoid
        }

        public readonly List<string> Notifications = new List<string>();

        public static void PushItemTransformNotification(CharacterMaster characterMaster, ItemIndex oldIndex, ItemIndex newIndex, TransformationType transformationType)
            => (Hooks.PushItemTransformNotification ?? ((orig, master, before, after, type) => orig(master, before, after, type)))(Show, characterMaster, oldIndex, newIndex, transformationType);

        public static void PushEquipmentTransformNotification(CharacterMaster characterMaster, EquipmentIndex oldIndex, EquipmentIndex newIndex, TransformationType transformationType)
            => (Hooks.PushEquipmentTransformNotification ?? ((orig, master, before, after, type) => orig(master, before, after, type)))(Show, characterMaster, oldIndex, newIndex, transformationType);

        // The game's own method
        private static void Show<TIndex>(CharacterMaster characterMaster, TIndex oldIndex, TIndex newIndex, TransformationType transformationType)
        {
            var queue = characterMaster.GetComponent<CharacterMasterNotificationQueue>() ?? characterMaster.gameObject.AddComponent<CharacterMasterNotificationQueue>();
            queue.Notifications.Add($"{typeof(TIndex).Name} {oldIndex} -> {newIndex} ({transformationType})");
        }
    }
}

namespace On.RoR2
{
    public static class CharacterMasterNotificationQueue
    {
        public delegate void orig_PushItemTransformNotification(CharacterMaster characterMaster, ItemIndex oldIndex, ItemIndex newIndex, TransformationType transformationType);

        public delegate void orig_PushEquipmentTransformNotification(CharacterMaster characterMaster, EquipmentIndex oldIndex, EquipmentIndex newIndex, TransformationType transformationType);

        /// <summary>
        /// A single settable hook here, unlike MMHOOK, which exposes an event that hooks are added
        /// to; when unset, the push calls straight through to Show.
        /// </summary>
        public static Action<orig_PushItemTransformNotification, CharacterMaster, ItemIndex, ItemIndex, TransformationType> PushItemTransformNotification;

        public static Action<orig_PushEquipmentTransformNotification, CharacterMaster, EquipmentIndex, EquipmentIndex, TransformationType> PushEquipmentTransformNotification;
    }
}
