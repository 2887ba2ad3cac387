// Stand-in for Unity's UnityEngine: Font.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
