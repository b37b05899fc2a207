/* Stand-in for the game's CharacterAfflictions: a character's statuses (one value per STATUSTYPE,
 * each 0..1, summed by statusSum) and its active afflictions, which run OnApplied when added and
 * OnRemoved when removed or when their totalTime has passed. */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE
    {
        Injury,
        Hunger,
        Cold,
        Poison,
        Crab,
        Curse,
        Drowsy,
        Weight,
        Hot,
        Thorns
    }

    public Character character;
    public float[] currentStatuses;
    public List<Affliction> afflictionList;

    public float statusSum
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            float sum = 0f;
            foreach (float status in currentStatuses)
                sum += status;
            return sum;
        }
    }

    private void Awake()
    {
        character = GetComponent<Character>();
        currentStatuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];
        afflictionList = new List<Affliction>();
    }

    private void Update()
    {
        for (int i = afflictionList.Count - 1; i >= 0; i--)
        {
            Affliction affliction = afflictionList[i];
            affliction.timeElapsed += Time.deltaTime;
            if (affliction.totalTime > 0f && affliction.timeElapsed >= affliction.totalTime)
                RemoveAffliction(affliction);
        }
    }

    public float GetCurrentStatus(STATUSTYPE statusType)
    {
        return currentStatuses[(int)statusType];
    }

    public void SetStatus(STATUSTYPE statusType, float amount)
    {
        currentStatuses[(int)statusType] = Mathf.Clamp01(amount);
    }

    public void AddStatus(STATUSTYPE statusType, float amount)
    {
        SetStatus(statusType, GetCurrentStatus(statusType) + amount);
    }

    public void SubtractStatus(STATUSTYPE statusType, float amount)
    {
        SetStatus(statusType, GetCurrentStatus(statusType) - amount);
    }

    public void ClearAllStatus()
    {
        Array.Clear(currentStatuses, 0, currentStatuses.Length);
    }

    // An item's affliction is a template shared by its copies: the character gets its own copy.
    public Affliction AddAffliction(Affliction affliction)
    {
        Affliction added = affliction.Copy();
        added.character = character;
        added.timeElapsed = 0f;
        afflictionList.Add(added);
        added.OnApplied();
        return added;
    }

    public void RemoveAffliction(Affliction affliction)
    {
        affliction.OnRemoved();
        afflictionList.Remove(affliction);
    }

    public bool HasAfflictionType(Affliction.AfflictionType afflictionType, out Affliction affliction)
    {
        foreach (Affliction active in afflictionList)
        {
            if (active.GetAfflictionType() == afflictionType)
            {
                affliction = active;
                return true;
            }
        }
        affliction = null;
        return false;
    }

    // Sends the statuses to the other clients' copies (or to one player).
    public void PushStatuses(Player player = null)
    {
        object statuses = currentStatuses.Clone();
        if (player == null)
            character.photonView.RPC(nameof(SyncStatusesRpc), RpcTarget.Others, statuses);
        else
            character.photonView.RPC(nameof(SyncStatusesRpc), player, statuses);
    }

    [PunRPC]
    public void SyncStatusesRpc(float[] statuses)
    {
        Array.Copy(statuses, currentStatuses, currentStatuses.Length);
    }
}
