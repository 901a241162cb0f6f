// Stand-in for Unity's rendering assets and components, as plain data (nothing is drawn): Shader, Material, Renderer, ParticleSystemRenderer, Texture2D, Sprite.
namespace UnityEngine
{
    public partial class Shader : Object
    {
        private Shader()
        {
        }

        internal Shader(string name) => this.name = name;
    }

    public partial class Material : Object
    {
        // A blank material gets its own blank shader, so a swapped shader is always a different object.
        private Material() : this(new Shader("Standard"))
        {
        }

        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        // Copies the properties (here the color), not the shader, as Unity does.
        public void CopyPropertiesFromMaterial(Material mat) => color = mat.color;
    }

    public partial class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial { get; set; }
    }

    public partial class Texture : Object
    {
    }

    public partial class Texture2D : Texture
    {
    }

    public partial class Sprite : Object
    {
    }
}
