/* Stand-in for the game's Character: a player's body. Awake builds the parts its prefab would carry
 * (data, afflictions, movement, input, animations, climbing, grabbing, ragdoll parts "Hip", "Torso",
 * "Head", heat emission), registers the character on the client it lives on and counts the per-frame
 * timers. Stamina is spent through UseStamina, and Fall takes control away for a while. */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class CharacterRefs
{
    public CharacterAfflictions afflictions;
    public CharacterMovement movement;
    public CharacterRagdoll ragdoll;
    public CharacterAnimations animations;
    public CharacterClimbing climbing;
    public CharacterGrabbing grabbing;
    public CharacterHeatEmission heatEmission;
}

public class Character : MonoBehaviourPun
{
    public static List<Character> AllCharacters = new List<Character>();
    public static Character localCharacter;
    public static Character observedCharacter;

    private const float JumpSpeed = 5f;

    public CharacterData data;
    public CharacterRefs refs;
    public CharacterInput input;

    public bool IsLocal => photonView.IsMine;

    public bool IsGhost { get; set; }

    public string characterName => photonView.Owner != null ? photonView.Owner.NickName : name;

    public Vector3 Center
    {
        get
        {
            Bodypart hip = GetBodypart(BodypartType.Hip);
            return hip != null ? hip.transform.position : transform.position;
        }
    }

    private void Awake()
    {
        data = Part<CharacterData>();
        refs = new CharacterRefs();
        refs.afflictions = Part<CharacterAfflictions>();
        refs.movement = Part<CharacterMovement>();
        input = Part<CharacterInput>();
        refs.animations = Part<CharacterAnimations>();
        refs.climbing = Part<CharacterClimbing>();
        refs.grabbing = Part<CharacterGrabbing>();
        refs.ragdoll = Part<CharacterRagdoll>();
        if (transform.Find("Hip") == null)
        {
            AddBodypart("Hip", BodypartType.Hip, 1f);
            AddBodypart("Torso", BodypartType.Torso, 1.5f);
            AddBodypart("Head", BodypartType.Head, 2f);
        }
        refs.ragdoll.partList = new List<Bodypart>(GetComponentsInChildren<Bodypart>(true));
        refs.heatEmission = Part<CharacterHeatEmission>();

        // Copies of this character living on other clients are not this client's characters.
        if (photonView.Client == PhotonNetwork.LocalPlayer)
        {
            AllCharacters.Add(this);
            if (IsLocal)
            {
                localCharacter = this;
                observedCharacter = this;
            }
        }
    }

    private T Part<T>() where T : Component
    {
        T part = GetComponent<T>();
        return part != null ? part : gameObject.AddComponent<T>();
    }

    private void AddBodypart(string partName, BodypartType partType, float height)
    {
        GameObject go = new GameObject(partName);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = new Vector3(0f, height, 0f);
        go.layer = HelperFunctions.CharacterLayer;
        Bodypart part = go.AddComponent<Bodypart>();
        part.partType = partType;
        part.Rig = go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        data.sinceUseStamina += dt;
        data.sinceJump += dt;
        data.fallSeconds = Mathf.Max(0f, data.fallSeconds - dt);
        bool down = data.fallSeconds > 0f || data.passedOut || data.fullyPassedOut || data.dead;
        data.currentRagdollControll = down ? 0f : data.ragdollControlClamp;
        data.outOfStaminaFor = data.currentStamina + data.extraStamina <= 0.005f ? data.outOfStaminaFor + dt : 0f;
        data.groundedFor = data.isGrounded ? data.groundedFor + dt : 0f;
    }

    private void LateUpdate()
    {
        data.lastFrameTotalStamina = data.currentStamina + data.extraStamina;
    }

    private void OnDestroy()
    {
        AllCharacters.Remove(this);
        if (ReferenceEquals(localCharacter, this))
            localCharacter = null;
        if (ReferenceEquals(observedCharacter, this))
            observedCharacter = null;
    }

    public static bool GetCharacterWithPhotonID(int photonID, out Character character)
    {
        foreach (Character candidate in AllCharacters)
        {
            if (candidate != null && candidate.photonView.ViewID == photonID)
            {
                character = candidate;
                return true;
            }
        }
        character = null;
        return false;
    }

    public Bodypart GetBodypart(BodypartType partType)
    {
        if (refs == null || refs.ragdoll == null || refs.ragdoll.partList == null)
            return null;
        foreach (Bodypart part in refs.ragdoll.partList)
        {
            if (part != null && part.partType == partType)
                return part;
        }
        return null;
    }

    public float GetMaxStamina()
    {
        return Mathf.Max(0f, 1f - refs.afflictions.statusSum);
    }

    public void ClampStamina()
    {
        data.currentStamina = Mathf.Clamp(data.currentStamina, 0f, GetMaxStamina());
        data.extraStamina = Mathf.Clamp01(data.extraStamina);
    }

    public void AddStamina(float add)
    {
        data.currentStamina = Mathf.Clamp(data.currentStamina + add, 0f, GetMaxStamina());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddExtraStamina(float add)
    {
        data.extraStamina = Mathf.Clamp01(data.extraStamina + add);
    }

    // Spends from the stamina bar first, then from the bonus bar when allowed. When not enough is
    // there it spends nothing and returns false, unless forced, which spends what there is.
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool UseStamina(float usage, bool useBonusStamina, bool forced)
    {
        float available = data.currentStamina + (useBonusStamina ? data.extraStamina : 0f);
        if (usage > available && !forced)
            return false;

        float fromCurrent = Mathf.Min(usage, data.currentStamina);
        data.currentStamina -= fromCurrent;
        if (useBonusStamina)
            data.extraStamina = Mathf.Max(0f, data.extraStamina - (usage - fromCurrent));
        data.sinceUseStamina = 0f;
        return true;
    }

    // The character goes down: no ragdoll control until the seconds have passed.
    private void Fall(float seconds, float screenShake = 0f)
    {
        data.fallSeconds = Mathf.Max(data.fallSeconds, seconds);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasMeaningfulTempStatuses()
    {
        foreach (float status in refs.afflictions.currentStatuses)
        {
            if (status > 0.05f)
                return true;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckJump()
    {
        return data.isGrounded && !data.isClimbing && data.currentRagdollControll > 0f
            && data.currentStamina + data.extraStamina > 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnJump()
    {
        foreach (Bodypart part in refs.ragdoll.partList)
            part.AddForce(Vector3.up * JumpSpeed, ForceMode.VelocityChange);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DragTowards(Vector3 target, float force)
    {
        Vector3 direction = (target - Center).normalized;
        GetBodypart(BodypartType.Hip).AddForce(direction * force, ForceMode.Acceleration);
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetFedItemRPC(int itemPhotonID)
    {
        PhotonView view = PhotonView.Find(itemPhotonID);
        if (view == null)
            return;
        Item item = view.GetComponent<Item>();
        // The item is eaten once, on this client, where Consume finds the eater among its copies.
        if (item != null && photonView.Client == PhotonNetwork.LocalPlayer)
            item.Consume(photonView.ViewID);
    }
}
