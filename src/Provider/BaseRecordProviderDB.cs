/*
 * Adds an XML cache file to the record provider. When useDatabase is on and the file exists, Load
 * reads the saved list instead of calling the subclass load. On application quit, outside editor
 * mode, the current records are written back to the file. The file path is persistentDataPath plus
 * the uid and the .djdb extension. A forced reload skips the cache, and DeleteDB removes the file
 * and then forces a fresh load.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Provider
{
   /// <summary>Base class of a database record provider.</summary>
   [ExecuteInEditMode]
   public abstract class BaseRecordProviderDB : BaseRecordProvider, IRecordProviderDB
   {
      #region Variables

      [Tooltip("Use a database file to store the processed records (default: true).")]
      [SerializeField][FormerlySerializedAs("UseDatabase")] private bool useDatabase = true;

      /// <summary>
      /// Names the cache file, so providers with the same uid read and write one file.
      /// </summary>
      [HideInInspector]
      public string uid;

      #endregion


      #region Properties

      public bool UseDatabase
      {
         get => useDatabase;
         set => useDatabase = value;
      }

      public bool hasDBFile
      {
         get => File.Exists(DBFilePath);
      }

      public string DBFilePath
      {
         get => Application.persistentDataPath + "/" + uid + ".djdb";
      }

      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Saving happens only in play mode, so editor sessions never write the cache.
      /// </summary>
      protected virtual void OnApplicationQuit()
      {
         if (useDatabase && !BaseHelper.isEditorMode)
         {
            SaveDB();
         }
      }

      #endregion


      #region Public methods

      public override void Load(bool forceReload = false)
      {
         if (forceReload || !loading)
         {
            // The cache is used only when a reload is not forced. A forced Load always goes to the
            // subclass load.
            if (useDatabase && !forceReload && hasDBFile)
            {
               Records.Clear();

               loading = true;
               isReady = false;

               if (BaseHelper.isEditorMode)
               {
                  loadFile();
               }
               else
               {
                  // The cache path waits 0.2 seconds before running, instead of the 0.1 seconds
                  // used by the base path.
                  Invoke(nameof(loadFile), 0.2f);
               }
            }
            else
            {
               base.Load(forceReload);
            }
         }
      }

      /// <summary>
      /// An empty or null path falls back to DBFilePath. The current records field is serialized as
      /// it stands.
      /// </summary>
      public virtual void SaveDB(string filePath = "")
      {
         XmlHelper.SerializeToFile(records, string.IsNullOrEmpty(filePath) ? DBFilePath : filePath);
      }

      /// <summary>
      /// Skips the loading guard and reads synchronously, replacing the current list without
      /// clearing it first.
      /// </summary>
      public virtual void LoadDB(string filePath = "")
      {
         loading = true;
         isReady = false;

         loadFile(filePath);
      }

      /// <summary>
      /// If no file exists, nothing happens and no reload starts. Any exception from deleting or
      /// reloading is logged, not rethrown.
      /// </summary>
      public void DeleteDB()
      {
         try
         {
            if (hasDBFile)
            {
               File.Delete(DBFilePath);
               Load(true);
            }
         }
         catch (Exception ex)
         {
            Debug.LogError("Could not delete the DB-file: " + ex, this);
         }
      }

      #endregion


      #region Private methods

      private void loadFile()
      {
         loadFile(DBFilePath);
      }

      /// <summary>
      /// Replaces records with the deserialized list, then calls onRecordsChange so loading is
      /// cleared and listeners are told.
      /// </summary>
      private void loadFile(string filePath)
      {
         records = XmlHelper.DeserializeFromFile<List<Record>>(string.IsNullOrEmpty(filePath) ? DBFilePath : filePath, false);

         onRecordsChange();
      }

      #endregion
   }
}
