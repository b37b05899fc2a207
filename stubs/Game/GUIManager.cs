/* Stand-in for the game's HUD: the GUIManager builds the stamina bar as its prefab holds it, with
   one affliction bar per status (each with a Fill and an Icon image). Every frame each bar is
   sized from the observed character's status of its type, eased, and drawn at its width. */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;

    public StaminaBar bar;

    private void Awake()
    {
        instance = this;
        GameObject go = new GameObject("StaminaBar", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        bar = go.AddComponent<StaminaBar>();
    }
}

public class StaminaBar : MonoBehaviour
{
    public RectTransform fullBar;
    public float minAfflictionWidth = 10f;
    public BarAffliction[] afflictions;

    private static readonly Color[] Colors =
    {
        new Color(0.80f, 0.15f, 0.15f, 1f),
        new Color(0.85f, 0.55f, 0.10f, 1f),
        new Color(0.30f, 0.60f, 0.95f, 1f),
        new Color(0.45f, 0.80f, 0.20f, 1f),
        new Color(0.95f, 0.35f, 0.30f, 1f),
        new Color(0.50f, 0.20f, 0.60f, 1f),
        new Color(0.60f, 0.60f, 0.85f, 1f),
        new Color(0.55f, 0.45f, 0.35f, 1f),
        new Color(0.95f, 0.75f, 0.20f, 1f),
        new Color(0.25f, 0.55f, 0.30f, 1f),
    };

    private void Awake()
    {
        if (fullBar != null) return;
        fullBar = NewRect("FullBar", transform, new Vector2(400f, 20f));
        fullBar.gameObject.AddComponent<Image>().color = new Color(1f, 0.9f, 0.3f, 1f);

        List<BarAffliction> bars = new List<BarAffliction>();
        foreach (CharacterAfflictions.STATUSTYPE type in Enum.GetValues(typeof(CharacterAfflictions.STATUSTYPE)))
        {
            RectTransform rt = NewRect(type + "Bar", transform, new Vector2(0f, 20f));
            BarAffliction bar = rt.gameObject.AddComponent<BarAffliction>();
            bar.afflictionType = type;
            NewRect("Fill", rt, new Vector2(0f, 20f)).gameObject.AddComponent<Image>().color = Colors[bars.Count % Colors.Length];
            bar.icon = NewRect("Icon", rt, new Vector2(20f, 20f)).gameObject.AddComponent<Image>();
            bar.icon.color = Color.white;
            rt.gameObject.SetActive(false);
            bars.Add(bar);
        }
        afflictions = bars.ToArray();
    }

    private static RectTransform NewRect(string name, Transform parent, Vector2 size)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.sizeDelta = size;
        return rt;
    }

    public void ChangeBar()
    {
        foreach (BarAffliction bar in afflictions)
        {
            if (bar != null) bar.ChangeAffliction(this);
        }
    }

    private void Update()
    {
        foreach (BarAffliction bar in afflictions)
        {
            if (bar == null) continue;
            bar.ChangeAffliction(this);
            bar.UpdateAffliction(this);
            if (bar.transform is RectTransform rt) rt.sizeDelta = new Vector2(bar.width, rt.sizeDelta.y);
        }
    }
}

public class BarAffliction : MonoBehaviour
{
    public CharacterAfflictions.STATUSTYPE afflictionType;
    public Image icon;
    public float size;
    public float width;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeAffliction(StaminaBar bar)
    {
        Character observed = Character.observedCharacter;
        float status = observed != null ? observed.refs.afflictions.GetCurrentStatus(afflictionType) : 0f;
        size = bar.fullBar.sizeDelta.x * status;
        bool show = status > 0.01f;
        if (show && size < bar.minAfflictionWidth) size = bar.minAfflictionWidth;
        if (gameObject.activeSelf != show) gameObject.SetActive(show);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAffliction(StaminaBar bar)
    {
        width = Mathf.Lerp(width, size, Mathf.Min(Time.deltaTime * 10f, 1f));
    }
}
