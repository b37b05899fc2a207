/* Stand-in for the game's shared utilities object: it runs feeds, where one player (the giver)
   feeds the item in hand to another (the receiver). IDs are the characters' photon view IDs. */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class FeedData
{
    public int giverID;
    public int receiverID;
    public ushort itemID;
    public float totalItemTime;
    public float elapsed;
}

public class GameUtils : MonoBehaviour
{
    public static GameUtils instance;

    public List<FeedData> feedData = new List<FeedData>();

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartFeed(int giverID, int receiverID, ushort itemID, float totalItemTime)
    {
        feedData.Add(new FeedData
        {
            giverID = giverID,
            receiverID = receiverID,
            itemID = itemID,
            totalItemTime = totalItemTime
        });
        Item item = HeldItem(giverID, out Character giver);
        if (item != null) item.feeder = giver;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndFeed(int giverID)
    {
        feedData.RemoveAll(d => d.giverID == giverID);
        Item item = HeldItem(giverID, out _);
        if (item != null) item.feeder = null;
    }

    private void Update()
    {
        foreach (FeedData d in feedData.ToArray())
        {
            if (!feedData.Contains(d)) continue;
            d.elapsed += Time.deltaTime;
            if (d.elapsed < d.totalItemTime) continue;

            Item item = HeldItem(d.giverID, out _);
            if (item != null)
            {
                item.FinishCastSecondary();
                if (Character.GetCharacterWithPhotonID(d.receiverID, out Character receiver)) receiver.photonView.RPC("GetFedItemRPC", RpcTarget.All, item.photonView.ViewID);
            }
            EndFeed(d.giverID);
        }
    }

    private static Item HeldItem(int giverID, out Character giver)
    {
        if (!Character.GetCharacterWithPhotonID(giverID, out giver) || giver.data == null) return null;
        return giver.data.currentItem;
    }
}
