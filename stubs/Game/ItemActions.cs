/* Stand-in for the game's item actions: what an item does when it is used or eaten. Item.Consume
   gives each action its user (character) and item, then runs it. */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;

public class ItemActionBase : MonoBehaviour
{
    protected Character character;
    protected Item item;

    private static readonly MethodInfo ShallowCopy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    // An item's affliction is a template: each character gets its own copy.
    internal static Affliction CopyOf(Affliction template)
    {
        return template != null ? (Affliction)ShallowCopy.Invoke(template, null) : null;
    }

    internal void Bind(Character user, Item owner)
    {
        character = user;
        item = owner;
    }

    public virtual void RunAction()
    {
    }
}

public class Action_ReduceUses : ItemActionBase
{
    public int uses = 3;

    public override void RunAction()
    {
        if (uses > 0) uses--;
    }
}

public class Action_ApplyAffliction : ItemActionBase
{
    public Affliction affliction;

    public override void RunAction()
    {
        if (character == null || affliction == null) return;
        character.refs.afflictions.AddAffliction(CopyOf(affliction));
    }
}

public class Action_ApplyMassAffliction : Action_ApplyAffliction
{
    // The game asks every client to apply it to its own character; here this one client does.
    public override void RunAction()
    {
        TryAddAfflictionToLocalCharacter();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryAddAfflictionToLocalCharacter()
    {
        Character local = Character.localCharacter;
        if (local == null || affliction == null) return;
        local.refs.afflictions.AddAffliction(CopyOf(affliction));
    }
}

public class Action_RaycastDart : ItemActionBase
{
    public float maxDistance = 30f;
    // The dart's own effect on the character it hits (none when left empty).
    public Affliction afflictionOnHit;

    public override void RunAction()
    {
        if (character == null) return;
        Vector3 origin = character.Center;
        Vector3 direction = character.transform.forward;
        Vector3 endpoint = origin + direction * maxDistance;
        int characterID = -1;

        RaycastHit[] hits = Physics.RaycastAll(origin, direction, maxDistance, HelperFunctions.GetMask(HelperFunctions.LayerType.AllPhysical));
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (RaycastHit hit in hits)
        {
            bool isCharacter = CharacterRagdoll.TryGetCharacterFromCollider(hit.collider, out Character hitCharacter);
            if (isCharacter && hitCharacter == character) continue;
            endpoint = hit.point;
            if (isCharacter) characterID = hitCharacter.photonView.ViewID;
            break;
        }

        PhotonView view = GetComponent<PhotonView>();
        if (view != null) view.RPC("RPC_DartImpact", RpcTarget.All, characterID, origin, endpoint);
        else RPC_DartImpact(characterID, origin, endpoint);
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_DartImpact(int characterID, Vector3 origin, Vector3 endpoint)
    {
        if (characterID == -1 || afflictionOnHit == null) return;
        PhotonView view = PhotonNetwork.GetPhotonView(characterID);
        Character hit = view != null ? view.GetComponent<Character>() : null;
        if (hit != null && hit.IsLocal) hit.refs.afflictions.AddAffliction(CopyOf(afflictionOnHit));
    }
}
