// Stand-in for Jotunn's PrefabManager: only its Cache look-up of loaded objects by name.
namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static class Cache
        {
            /// <summary>
            /// The first live object of type T (assets included) with that name, or whose name ends in "/" and
            /// that name (a shader "Custom/Piece" is found as "Piece"), else null.
            /// </summary>
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                foreach (T candidate in UnityEngine.Resources.FindObjectsOfTypeAll<T>())
                {
                    if (candidate && (candidate.name == name || candidate.name.EndsWith("/" + name)))
                    {
                        return candidate;
                    }
                }

                return null;
            }
        }
    }
}
