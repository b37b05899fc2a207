/* Stand-in for the game's rope-anchor tool: while held it looks for a good anchor spot where the
   main camera looks, within range of its holder; holding use on such a spot drives an anchor in
   over castTime seconds, and letting go early pulls the unfinished anchor out. */
using Photon.Pun;
using UnityEngine;

public class RopeTier : MonoBehaviourPun
{
    public float maxAnchorGhostDistance = 4f;
    public float maxAnchorDistance = 3f;
    public float maxLookDistance = 10f;
    public float castTime = 1f;
    // The host's means to act: true while the player holds use.
    public bool casting;

    private bool releaseCheck;
    private RaycastHit? goodAnchorPlace;
    private RopeAnchor ropeAnchor;
    private float timeWithGoodAnchor;
    private Item item;
    private bool wasCasting;
    private bool castDone;

    private void Awake()
    {
        item = GetComponent<Item>();
    }

    private void Update()
    {
        if (item == null || item.itemState != ItemState.Held || item.holderCharacter == null)
        {
            PullAnchor();
            goodAnchorPlace = null;
            timeWithGoodAnchor = 0f;
            wasCasting = false;
            return;
        }

        if (casting && !wasCasting)
        {
            releaseCheck = false;
            castDone = false;
        }
        else if (!casting && wasCasting)
        {
            releaseCheck = true;
            PullAnchor();
        }
        wasCasting = casting;

        // Use held on a good spot: the anchor goes in there.
        if (casting && !castDone && goodAnchorPlace.HasValue)
        {
            if (ropeAnchor == null) ropeAnchor = new GameObject("RopeAnchor").AddComponent<RopeAnchor>();
            ropeAnchor.transform.position = goodAnchorPlace.Value.point;
            item.overrideForceProgress = true;
            item.overrideProgress = Mathf.Clamp01(item.overrideProgress + Time.deltaTime / castTime);
            if (item.overrideProgress >= 1f)
            {
                ropeAnchor.anchored = true;
                ropeAnchor = null;
                castDone = true;
                ResetProgress();
            }
        }

        // The spot looked at, if it is within range of the holder.
        goodAnchorPlace = null;
        if (MainCamera.instance != null)
        {
            Transform look = MainCamera.instance.transform;
            RaycastHit hit = HelperFunctions.LineCheck(look.position, look.position + look.forward * maxLookDistance, HelperFunctions.LayerType.TerrainMap);
            if (hit.collider != null && Vector3.Distance(hit.point, item.holderCharacter.Center) <= maxAnchorGhostDistance) goodAnchorPlace = hit;
        }
        timeWithGoodAnchor = goodAnchorPlace.HasValue ? timeWithGoodAnchor + Time.deltaTime : 0f;
    }

    private void PullAnchor()
    {
        if (ropeAnchor == null) return;
        Destroy(ropeAnchor.gameObject);
        ropeAnchor = null;
        ResetProgress();
    }

    private void ResetProgress()
    {
        if (item == null) return;
        item.overrideProgress = 0f;
        item.overrideForceProgress = false;
    }
}

public class RopeAnchor : MonoBehaviour
{
    // True once fully driven in; until then it is the cast's unfinished anchor.
    public bool anchored;
}
