// Stand-in for TextMesh Pro: a text that the scripts set and the start prints.
namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text;
    }
}
