/*
 * Runs the mod against the stub game in one process: pushes made while the server is active show
 * on the host, and the queued messages are then replayed as a client would receive them.
 */
#:project ../src/UntitledDifficultyMod/UntitledDifficultyMod.csproj
using R2API.Networking;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.CharacterMasterNotificationQueue;

new GameObject().AddComponent<UntitledDifficultyMod.Base>().Awake();
var master = new GameObject();
master.AddComponent<NetworkIdentity>();
var characterMaster = master.AddComponent<CharacterMaster>();

NetworkServer.active = true;
PushItemTransformNotification(characterMaster, (ItemIndex)3, (ItemIndex)7, TransformationType.ContagiousVoid);
PushEquipmentTransformNotification(characterMaster, (EquipmentIndex)1, (EquipmentIndex)2, TransformationType.Default);
var notifications = master.GetComponent<CharacterMasterNotificationQueue>().Notifications;
Console.WriteLine("Host shows: " + string.Join(", ", notifications));

notifications.Clear();
// Clearing first and leaving server mode lets the second print hold only what the received
// messages add, not the host's own entries.
NetworkServer.active = false;
NetworkingAPI.ReceiveAsClient();
Console.WriteLine("Client shows: " + string.Join(", ", notifications));
