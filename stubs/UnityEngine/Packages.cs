// Stand-ins for two packages the scripts use: TextMeshPro's text (TMPro.TMP_Text) and the
// third-party tree-wind component (GlobalWind.NM_Wind). They hold the values the scripts set.
namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}

namespace GlobalWind
{
    public class NM_Wind : UnityEngine.MonoBehaviour
    {
        public float WindSpeed;
    }
}
