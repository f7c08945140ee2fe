using UnityEngine;

namespace Crosstales.Common.Util
{
   /// <summary>Base class for a singleton behaviour.</summary>
   public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
   {
      #region Variables

      private static T instance;

      /// <summary>Path of the prefab in a Resources folder (optional).</summary>
      public static string PrefabPath;

      #endregion


      #region Properties

      /// <summary>The live instance: found in the scene, made from the prefab or on a new GameObject (none while quitting).</summary>
      public static T Instance
      {
         get
         {
            if (instance == null && !SingletonHelper.isQuitting)
            {
               instance = FindObjectOfType<T>();

               if (instance == null && !string.IsNullOrEmpty(PrefabPath))
               {
                  T prefab = Resources.Load<T>(PrefabPath);

                  if (prefab == null)
                     Debug.LogWarning("Prefab missing: " + PrefabPath);
                  else
                     instance = Instantiate(prefab);
               }

               if (instance == null)
                  instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }

            return instance;
         }
      }

      #endregion


      #region MonoBehaviour methods

      protected virtual void OnApplicationQuit()
      {
         SingletonHelper.isQuitting = true;
      }

      #endregion


      #region Public methods

      /// <summary>Destroys the instance.</summary>
      public static void DeleteInstance()
      {
         if (instance != null)
            Destroy(instance.gameObject);

         instance = null;
      }

      #endregion
   }

   /// <summary>State shared by all singletons.</summary>
   public static class SingletonHelper
   {
      /// <summary>Is the application quitting?</summary>
      public static bool isQuitting;
   }
}
