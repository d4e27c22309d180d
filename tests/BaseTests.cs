/*
 * Checks that transform notifications pushed on the host reach clients through the mod's message,
 * and that nothing else does. The static constructor runs Base.Awake once for all tests; each test
 * then gets a master with a network identity and server mode on, and ShownOnClient switches to
 * client mode, delivers every queued message and reads that master's notification list.
 */
using R2API.Networking;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UntitledDifficultyMod;
using Xunit;
using static RoR2.CharacterMasterNotificationQueue;

public class BaseTests
{
    private readonly CharacterMaster characterMaster;

    static BaseTests()
    {
        new GameObject().AddComponent<Base>().Awake();
    }

    public BaseTests()
    {
        characterMaster = new GameObject().AddComponent<CharacterMaster>();
        characterMaster.gameObject.AddComponent<NetworkIdentity>();
        NetworkServer.active = true;
    }

    private string[] ShownOnClient()
    {
        NetworkServer.active = false;
        NetworkingAPI.ReceiveAsClient();
        return characterMaster.GetComponent<CharacterMasterNotificationQueue>().Notifications.ToArray();
    }

    [Fact]
    public void ItemTransformationReachesClients()
    {
        PushItemTransformNotification(characterMaster, (ItemIndex)3, (ItemIndex)7, TransformationType.ContagiousVoid);
        var shown = "ItemIndex 3 -> 7 (ContagiousVoid)";
        // Two entries are expected: one shown on the host at the push, one added when the client
        // handles the message.
        Assert.Equal(new[] { shown, shown }, ShownOnClient());
    }

    [Fact]
    public void EquipmentTransformationReachesClients()
    {
        PushEquipmentTransformNotification(characterMaster, (EquipmentIndex)1, (EquipmentIndex)2, 0);
        var shown = "EquipmentIndex 1 -> 2 (Default)";
        Assert.Equal(new[] { shown, shown }, ShownOnClient());
    }

    [Fact]
    public void ShowsOnlyWhatTheHostSends()
    {
        var withoutIdentity = new GameObject().AddComponent<CharacterMaster>();
        PushEquipmentTransformNotification(withoutIdentity, 0, 0, 0);
        PushItemTransformNotification(characterMaster, 0, 0, 0);
        NetworkingAPI.ReceiveAsClient();
        NetworkServer.active = false;
        PushItemTransformNotification(characterMaster, 0, 0, 0);
        PushEquipmentTransformNotification(characterMaster, 0, 0, 0);
        // A default id has value 0, and stub ids start at 1, so no object is found for this
        // message.
        new Base.SyncItemTransformNotification(default, 0, 0, 0, false).OnReceived();
        Assert.Single(ShownOnClient());
        Assert.True(withoutIdentity.GetComponent<CharacterMasterNotificationQueue>());
    }
}
