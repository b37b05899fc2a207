/* Stand-in for the game's guidebook item: its pages render into a render texture that is sized
   to the book's resolution whenever the book is enabled. */
using UnityEngine;

public class Guidebook : MonoBehaviour
{
    public RenderTexture renderTexture;
    public int resolutionX = 512;
    public int resolutionY = 512;

    private void Awake()
    {
        if (renderTexture == null) renderTexture = new RenderTexture(256, 256, 24);
    }

    private void OnEnable()
    {
        if (renderTexture == null) return;
        renderTexture.width = resolutionX;
        renderTexture.height = resolutionY;
    }
}
