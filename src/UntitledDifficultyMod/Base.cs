/*
 * Makes item and equipment transformation notifications appear on clients by having the server
 * announce them. On the server, both hooks send a SyncItemTransformNotification carrying the
 * master's network id, the old and new indexes, the transformation type and an equipment flag,
 * then run the original push locally. On a client, the hooks drop locally raised pushes. They let
 * a push through only while OnReceived is replaying a server message, which it signals by raising
 * the static RecievingClient flag around its call.
 */
using BepInEx;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace UntitledDifficultyMod
{
    [BepInDependency("com.bepis.r2api")]
    [R2APISubmoduleDependency("NetworkingAPI")]
    [BepInPlugin("com.elrizo.NetworkedItemTransformNotifications", "NetworkedItemTransformNotifications", "1.0.0")]
    public class Base : BaseUnityPlugin
    {
        /// <summary>
        /// Static and shared by both hooks. It is true only inside OnReceived's replay, so a client
        /// hook can tell a server-sent push from one raised locally.
        /// </summary>
        public static bool RecievingClient = false;

        public void Awake()
        {
            // Registers the message type with NetworkingAPI so that instances sent with Send can
            // be reconstructed and dispatched to OnReceived on the receiving side.
            NetworkingAPI.RegisterMessageType<SyncItemTransformNotification>();

            On.RoR2.CharacterMasterNotificationQueue.PushEquipmentTransformNotification += CharacterMasterNotificationQueue_PushEquipmentTransformNotification;
            On.RoR2.CharacterMasterNotificationQueue.PushItemTransformNotification += CharacterMasterNotificationQueue_PushItemTransformNotification;
        }

        /// <summary>
        /// Indexes travel as plain ints so one message type serves both ItemIndex and
        /// EquipmentIndex. IsEquipmentNotification decides which enum they are cast back to on
        /// arrival.
        /// </summary>
        public class SyncItemTransformNotification : INetMessage, ISerializableObject
        {
            NetworkInstanceId MasterObjectID;
            int OldIndex;
            int NewIndex;
            CharacterMasterNotificationQueue.TransformationType TransformationType;
            bool IsEquipmentNotification;

            /// <summary>
            /// Parameterless constructor that leaves the fields at their defaults; Deserialize
            /// fills them from the reader.
            /// </summary>
            public SyncItemTransformNotification()
            {
            }

            public SyncItemTransformNotification(NetworkInstanceId masterObjectID, int oldIndex, int newIndex, CharacterMasterNotificationQueue.TransformationType transformationType, bool isEquipmentNotification)
            {
                MasterObjectID = masterObjectID;
                OldIndex = oldIndex;
                NewIndex = newIndex;
                TransformationType = transformationType;
                IsEquipmentNotification = isEquipmentNotification;
            }

            /// <summary>
            /// The write order (id, old index, new index, type as int, flag) must match the read
            /// order in Deserialize exactly, or every later field is misread.
            /// </summary>
            public void Serialize(NetworkWriter writer)
            {
                writer.Write(MasterObjectID);
                writer.Write(OldIndex);
                writer.Write(NewIndex);
                writer.Write((int)TransformationType);
                writer.Write(IsEquipmentNotification);
            }

            public void Deserialize(NetworkReader reader)
            {
                MasterObjectID = reader.ReadNetworkId();
                OldIndex = reader.ReadInt32();
                NewIndex = reader.ReadInt32();
                TransformationType = (CharacterMasterNotificationQueue.TransformationType)reader.ReadInt32();
                IsEquipmentNotification = reader.ReadBoolean();
            }

            /// <summary>
            /// The server already pushed the notification locally from its hook before sending, so
            /// it ignores the message here to avoid handling it a second time.
            /// </summary>
            public void OnReceived()
            {
                if (NetworkServer.active)
                {
                    return;
                }

                // If this client cannot find the object, or it has no CharacterMaster, the
                // notification is silently dropped.
                var masterObject = Util.FindNetworkObject(MasterObjectID);
                var characterMaster = masterObject ? masterObject.GetComponent<CharacterMaster>() : null;
                if (characterMaster)
                {
                    // The static push below is itself intercepted by the hooks, so the flag must
                    // be up first to let it reach the original. The finally block lowers it even
                    // if the push throws; otherwise later local pushes would slip through.
                    RecievingClient = true;
                    try
                    {
                        if (IsEquipmentNotification)
                        {
                            CharacterMasterNotificationQueue.PushEquipmentTransformNotification(characterMaster, (EquipmentIndex)OldIndex, (EquipmentIndex)NewIndex, TransformationType);
                        }
                        else
                        {
                            CharacterMasterNotificationQueue.PushItemTransformNotification(characterMaster, (ItemIndex)OldIndex, (ItemIndex)NewIndex, TransformationType);
                        }
                    }
                    finally
                    {
                        RecievingClient = false;
                    }
                }
            }
        }

        /// <summary>
        /// On the server this broadcasts and then falls through to orig. A master without a
        /// NetworkIdentity still gets its local notification, but nothing is sent. On a client,
        /// orig runs only during a replay.
        /// </summary>
        private void CharacterMasterNotificationQueue_PushEquipmentTransformNotification(On.RoR2.CharacterMasterNotificationQueue.orig_PushEquipmentTransformNotification orig, CharacterMaster characterMaster, EquipmentIndex oldIndex, EquipmentIndex newIndex, CharacterMasterNotificationQueue.TransformationType transformationType)
        {
            if (NetworkServer.active)
            {
                var masterIdentity = characterMaster.GetComponent<NetworkIdentity>();
                if (masterIdentity)
                {
                    new SyncItemTransformNotification(masterIdentity.netId, (int)oldIndex, (int)newIndex, transformationType, true).Send(NetworkDestination.Clients);
                }
            }
            else if (!RecievingClient)
            {
                // Clients get the message from the server
                return;
            }

            orig(characterMaster, oldIndex, newIndex, transformationType);
        }

        /// <summary>
        /// Same flow as the equipment hook, with the equipment flag set to false so receivers cast
        /// the indexes to ItemIndex.
        /// </summary>
        private void CharacterMasterNotificationQueue_PushItemTransformNotification(On.RoR2.CharacterMasterNotificationQueue.orig_PushItemTransformNotification orig, CharacterMaster characterMaster, ItemIndex oldIndex, ItemIndex newIndex, CharacterMasterNotificationQueue.TransformationType transformationType)
        {
            if (NetworkServer.active)
            {
                var masterIdentity = characterMaster.GetComponent<NetworkIdentity>();
                if (masterIdentity)
                {
                    new SyncItemTransformNotification(masterIdentity.netId, (int)oldIndex, (int)newIndex, transformationType, false).Send(NetworkDestination.Clients);
                }
            }
            else if (!RecievingClient)
            {
                // Clients get the message from the server
                return;
            }

            orig(characterMaster, oldIndex, newIndex, transformationType);
        }
    }
}
