// Stand-in for UnityEngine.PlayerPrefs: src/ only asks it to Save, which has nothing to write here.
namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public static void Save() { }
    }
}
