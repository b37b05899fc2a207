/*
 * Stand-in for the engine's UI graphics: Graphic with a colour and a material, Image with a
 * sprite, Text with a string. Nothing is drawn.
 */
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private Material _material;

        public Color color { get; set; } = Color.white;

        /// <summary>The graphic's own material, a blank default one until a material is set.</summary>
        public virtual Material material
        {
            get => _material ??= new Material(Shader.FromBundle("UI/Default")) { name = "Default UI Material" };
            set => _material = value;
        }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public Type type { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
