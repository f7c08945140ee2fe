using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Crosstales.Common.Util
{
   /// <summary>String settings that survive a restart, kept in a file in the persistent data path.</summary>
   public static class CTPlayerPrefs
   {
      #region Variables

      private static Dictionary<string, string> prefs;

      private static string file => Path.Combine(Application.persistentDataPath, "CTPlayerPrefs.json");

      /// <summary>
      /// Loaded once, on first use. A missing or unreadable file, or a JSON null, leaves an empty
      /// dictionary, so callers never see null.
      /// </summary>
      private static Dictionary<string, string> values
      {
         get
         {
            if (prefs == null)
            {
               try
               {
                  prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : null;
               }
               catch (Exception ex)
               {
                  Debug.LogWarning("Could not read the preferences: " + ex);
               }

               prefs = prefs ?? new Dictionary<string, string>();
            }

            return prefs;
         }
      }

      #endregion


      #region Public methods

      public static bool HasKey(string key) => values.ContainsKey(key);

      /// <summary>
      /// A missing key reads as an empty string; HasKey tells it apart from a stored empty value.
      /// </summary>
      public static string GetString(string key) => values.TryGetValue(key, out string value) ? value : string.Empty;

      /// <summary>
      /// Changes stay in memory until Save.
      /// </summary>
      public static void SetString(string key, string value) => values[key] = value;

      /// <summary>Writes the settings to their file.</summary>
      public static void Save()
      {
         try
         {
            // The whole dictionary overwrites the file; a failure is only logged.
            File.WriteAllText(file, JsonSerializer.Serialize(values));
         }
         catch (Exception ex)
         {
            Debug.LogError("Could not save the preferences: " + ex);
         }
      }

      #endregion
   }
}
