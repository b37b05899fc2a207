/* Stand-in for the game's item parts: the base ItemComponent, the cooking part (whose over-cooked
   explosion the plug-in hooks) and the lantern with its light. */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemComponent : MonoBehaviour
{
    public Item item;

    protected virtual void Awake()
    {
        item = GetComponent<Item>();
    }
}

public class ItemCooking : ItemComponent
{
    // The explosion after over-cooking; the plug-in's prefixes do their work before it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CookingExplodeImpl()
    {
        Debug.Log($"{item?.name} exploded after cooking");
    }
}

public class Lantern : ItemComponent
{
    public GameObject lanternLight;
    // The host's means to act: the player lights or snuffs the lantern.
    public bool lit;

    protected override void Awake()
    {
        base.Awake();
        if (lanternLight == null)
        {
            lanternLight = new GameObject("Light");
            lanternLight.transform.SetParent(transform, false);
            lanternLight.SetActive(false);
        }
    }

    private void Update()
    {
        bool on = lit && item != null && item.itemState == ItemState.Held;
        if (lanternLight.activeSelf != on) lanternLight.SetActive(on);
    }
}
