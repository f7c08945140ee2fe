/*
 * Unity calls setup before the first scene loads, and the static constructor also calls it, so the
 * GlobalCache prefab path is set early.
 */
using UnityEngine;

namespace Crosstales.DJ.Util
{
    public class SetupProject
    {
        static SetupProject()
        {
            setup();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void setup()
        {
            Crosstales.Common.Util.Singleton<GlobalCache>.PrefabPath = "Prefabs/GlobalCache";
        }
    }
}
