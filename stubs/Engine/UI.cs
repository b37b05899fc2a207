/*
 * Stand-in for the engine's UI graphics: Graphic with a colour and a material, Image with a
 * sprite. Nothing is drawn.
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
        public Sprite sprite { get; set; }
    }
}
