/*
 * Abstract Unity component that loads a list of Record objects and reports when the list is ready
 * or when loading fails. Start calls Load only if the auto-update flag for the current mode (play
 * or editor) is set. Load clears the list and runs the subclass's load, either at once in editor
 * mode or after a 0.1-second Invoke delay. The subclass fills Records, for example through
 * fillRecords or by adding to it directly, and must finish with onRecordsChange. That call sets
 * isReady, clears the loading flag and raises both the C# event and, outside editor mode, the
 * serialized Unity event.
 */
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model.Enum;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using Crosstales.DJ.Model.Event;

namespace Crosstales.DJ.Provider
{
   /// <summary>Base class of a record provider.</summary>
   [ExecuteInEditMode]
   public abstract class BaseRecordProvider : MonoBehaviour, IRecordProvider
   {
      #region Variables

      /// <summary>
      /// Both flags are passed into every Record that fillRecords builds, so turning them on makes
      /// each Record constructor do the costly work.
      /// </summary>
      [Header("General Settings")]
      [Tooltip("Load the tag of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).")]
      [SerializeField][FormerlySerializedAs("LoadTag")] private bool loadTag;
      [Tooltip("Read the file size of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).")]
      [SerializeField][FormerlySerializedAs("ReadFileSize")] private bool readFileSize;

      /// <summary>
      /// Start reads only one of these two flags, chosen by BaseHelper.isEditorMode.
      /// </summary>
      [Header("General Behaviour")]
      [Tooltip("Auto-update the record list (default: true).")]
      [SerializeField][FormerlySerializedAs("AutoUpdate")] private bool autoUpdate = true;
      [Tooltip("Auto-update the record list in Editor (default: false).")]
      [SerializeField][FormerlySerializedAs("AutoUpdateInEditor")] private bool autoUpdateInEditor;

      /// <summary>
      /// Shared with subclasses. fillRecords replaces this list with a new instance, so a reference
      /// taken earlier from Records stops seeing updates after that.
      /// </summary>
      protected List<Record> records = new List<Record>();

      /// <summary>
      /// Set when a load starts and cleared in onRecordsChange. While it is true, Load without
      /// forceReload does nothing.
      /// </summary>
      protected bool loading;
      protected string errorMessage;

      #endregion


      #region Events

      //Events
      public event RecordsChange OnRecordsChange;
      public event ErrorProvider OnErrorProvider;

      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Stores Application.isPlaying in the shared BaseHelper flag before Start runs.
      /// </summary>
      protected virtual void Awake()
      {
         BaseHelper.ApplicationIsPlaying = UnityEngine.Application.isPlaying;
      }

      protected virtual void Start()
      {
         // Example: in play mode with autoUpdate true the provider loads; in the editor with
         // autoUpdateInEditor false, its default, it does not.
         if ((autoUpdate && !BaseHelper.isEditorMode) || (autoUpdateInEditor && BaseHelper.isEditorMode))
         {
            Load();
         }
      }

      #endregion


      #region Properties

      /// <summary>
      /// The serialized Unity events are supplied by each subclass and raised only outside editor
      /// mode.
      /// </summary>
      protected abstract RecordsChangeEvent onRecordsChanged
      {
         get;
      }

      protected abstract ErrorProviderEvent onErrorProviderInfo
      {
         get;
      }

      public bool LoadTag
      {
         get => loadTag;
         set => loadTag = value;
      }
      public bool ReadFileSize
      {
         get => readFileSize;
         set => readFileSize = value;
      }
      public bool AutoUpdate
      {
         get => autoUpdate;
         set => autoUpdate = value;
      }
      public bool AutoUpdateInEditor
      {
         get => autoUpdateInEditor;
         set => autoUpdateInEditor = value;
      }

      /// <summary>
      /// These use the same backing fields as LoadTag, ReadFileSize and AutoUpdate, so both names
      /// read and write one flag.
      /// </summary>
      public bool isLoadTag
      {
         get => loadTag;
         set => loadTag = value;
      }


      public bool isReadFileSize
      {
         get => readFileSize;
         set => readFileSize = value;
      }

      public bool isAutoUpdate
      {
         get => autoUpdate;
         set => autoUpdate = value;
      }

      /// <summary>
      /// False while a load is pending and set true by onRecordsChange.
      /// </summary>
      public bool isReady { get; set; }

      public List<Record> Records
      {
         get => records;
         private set => records = value;
      }

      /// <summary>
      /// Sums Duration over all records and gives 0 for an empty list. Example: durations 180.5 and
      /// 200 give 380.5.
      /// </summary>
      public double TotalPlaytime => Records.Aggregate<Record, double>(0, (current, record) => current + record.Duration);

      public long TotalSize
      {
         get => Records.Sum(record => record.FileSize);
      }

      #endregion


      #region Public methods

      /// <summary>
      /// With forceReload, the loading guard is skipped, so a call during a pending delayed load
      /// clears the list again and schedules a second load. Invoke finds the method by the name
      /// "load" on the runtime type.
      /// </summary>
      public virtual void Load(bool forceReload = false)
      {
         if (forceReload || !loading)
         {
            loading = true;
            isReady = false;

            // Clearing first lets subclasses that append to Records, such as the clip provider,
            // start from an empty list.
            Records.Clear();

            // In editor mode nothing is scheduled, so the load runs at once.
            if (!BaseHelper.isEditorMode)
            {
               Invoke(nameof(load), 0.1f);
            }
            else
            {
               load();
            }
         }
      }

      #endregion


      #region Private methods

      /// <summary>
      /// An implementation must end with onRecordsChange. Otherwise loading stays true and later
      /// calls to Load without forceReload are ignored.
      /// </summary>
      protected abstract void load();

      /// <summary>AudioFormat extension.</summary>
      /// <returns>AudioFormat extension.</returns>
      /// <param name="audioFormat"></param>
      protected static string determineAudioFormatExtension(AudioFormat audioFormat = AudioFormat.MP3)
      {
         // If the format has no case, the method logs a warning and returns the wildcard "*". AIFF
         // returns "aif*", so a wildcard match covers both .aif and .aiff.
         string ext = "*";

         switch (audioFormat)
         {
            case AudioFormat.MP3:
               ext = "mp3";
               break;
            case AudioFormat.OGG:
               ext = "ogg";
               break;
            case AudioFormat.XM:
               ext = "xm";
               break;
            case AudioFormat.IT:
               ext = "it";
               break;
            case AudioFormat.MOD:
               ext = "mod";
               break;
            case AudioFormat.S3M:
               ext = "s3m";
               break;
            case AudioFormat.WAV:
               ext = "wav";
               break;
            case AudioFormat.AIFF:
               ext = "aif*";
               break;
            default:
               Debug.LogWarning("Could not determine audio format!");
               break;
         }

         return ext;
      }

      protected void fillRecords(string[] list)
      {
         // A null list leaves Records as it was.
         if (list != null)
         {
            Records = new List<Record>(list.Length); //init the size initially, because it is much faster

            // Records are built lazily one at a time, each with the current loadTag and
            // readFileSize.
            foreach (Record record in list.Select(entry => new Record(entry, loadTag, readFileSize)))
            {
               // Entries whose Format is UNKNOWN are dropped. Example: three paths with one
               // unreadable format give two records.
               if (record.Format != AudioFormat.UNKNOWN)
               {
                  Records.Add(record);

                  if (Config.DEBUG)
                  {
                     Debug.Log("Record added: " + record, this);
                  }
               }
               else if (Config.DEBUG)
               {
                  Debug.Log("Record was invalid: " + record, this);
               }
            }
         }
      }

      /// <summary>
      /// isReady and loading are set before the events fire, so handlers already see a finished
      /// load and can start another.
      /// </summary>
      protected virtual void onRecordsChange()
      {
         isReady = true;
         loading = false;

         if (Config.DEBUG)
         {
            Debug.Log("onRecordsChange BaseRecordProvider", this);
         }

         if (!BaseHelper.isEditorMode)
         {
            onRecordsChanged?.Invoke();
         }

         OnRecordsChange?.Invoke();
      }

      /// <summary>
      /// Only reports the error. It leaves loading and isReady as they are.
      /// </summary>
      protected virtual void onErrorProvider(string info)
      {
         if (Config.DEBUG)
         {
            Debug.Log("onErrorProvider: " + info, this);
         }

         if (!BaseHelper.isEditorMode)
         {
            onErrorProviderInfo?.Invoke(info);
         }

         OnErrorProvider?.Invoke(info);
      }

      #endregion
   }
}
