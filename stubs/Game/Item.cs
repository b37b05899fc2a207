/* Stand-in for the game's item: a thing a character holds, eats or feeds to another player.
   Eating runs every ItemActionBase on it for the eater. */
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public enum ItemState
{
    Ground,
    Held,
    InBackpack
}

public class Item : MonoBehaviourPun
{
    public ushort itemID;
    public Character holderCharacter;
    public ItemState itemState;
    public float overrideProgress;
    public bool overrideForceProgress;

    // Set by GameUtils while this item is being fed to someone.
    internal Character feeder;

    // The host's means to act: put the item in a character's hand, or take it out again.
    public void Hold(Character character)
    {
        if (holderCharacter != null && holderCharacter != character) Release(ItemState.Ground);
        holderCharacter = character;
        itemState = ItemState.Held;
        character.data.currentItem = this;
        transform.SetParent(character.transform, false);
        transform.localPosition = new Vector3(0f, 1f, 0.5f);
    }

    public void Drop()
    {
        Release(ItemState.Ground);
    }

    public void Stow()
    {
        Release(ItemState.InBackpack);
    }

    private void Release(ItemState state)
    {
        if (holderCharacter != null && holderCharacter.data.currentItem == this) holderCharacter.data.currentItem = null;
        holderCharacter = null;
        itemState = state;
        transform.SetParent(null, true);
    }

    // Hooked methods below are kept out of their callers by the JIT so the hooks always run.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Consume(int consumerID)
    {
        PhotonView view = PhotonNetwork.GetPhotonView(consumerID);
        Character consumer = view != null ? view.GetComponent<Character>() : null;
        foreach (ItemActionBase action in GetComponents<ItemActionBase>())
        {
            action.Bind(consumer, this);
            action.RunAction();
        }
    }

    public bool TryGetFeeder(out Character feeder)
    {
        feeder = this.feeder;
        return feeder != null;
    }

    // The holder's secondary cast (feeding) has finished; the fed player eats the item through GetFedItemRPC.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishCastSecondary()
    {
    }
}
