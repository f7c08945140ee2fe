/*
 * Plays records from a set through a turntable. The ISet members forward to the set and return an
 * empty list, 0 or null when there is none. The BasePlayer members forward straight to the
 * turntable. Start subscribes to turntable and set events, and OnDestroy removes those
 * subscriptions. Play throttles repeated calls, stops the turntable and may pull a fresh record.
 * It then starts playback after a short Invoke delay. At audio end or after an error, endless play
 * moves on in the direction Next or Previous last took, and Update watches the global filter for
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Model.Event;
using Crosstales.DJ.Set;

namespace Crosstales.DJ
{
   /// <summary>Plays a 'set' of 'records'. Use the 'Turntable'-component to influence the behaviour.</summary>
   [ExecuteInEditMode]
   [HelpURL("https://www.vendor.example/media/data/assets/DJ/api/class_simple_player.html")]
   public class SimplePlayer : BasePlayer, ISet
   {

      #region Variables

      /// <summary>
      /// Backing field that may be left empty in the inspector; the Turntable property then fills
      /// it from Turntable.Instance on first read. FormerlySerializedAs keeps values saved under
      /// the older capitalized names.
      /// </summary>
      [FormerlySerializedAs("Turntable")]
      [Header("General Settings")]
      [Tooltip("'Turntable' from the scene (optional).")]
      [SerializeField]
      private Turntable turntable;

      /// <summary>
      /// Source of records. Nearly every ISet member below checks it for null and returns an empty
      /// list, 0 or null instead of throwing.
      /// </summary>
      [FormerlySerializedAs("Set")]
      [Tooltip("'Set' from the scene.")]
      [SerializeField]
      private BaseSet set;

      /// <summary>
      /// Global filter, used by getFilter whenever no explicit filter with active filtering is
      /// passed in. Update compares it every frame against the snapshot in currentFilter.
      /// </summary>
      [FormerlySerializedAs("Filter")]
      [Tooltip("Global RecordFilter (active if no explicit filter is given).")]
      [SerializeField]
      private RecordFilter filter;
      /// <summary>
      /// Auto-play is honored once, in onRecordsChange outside editor mode. The playedOnStart flag
      /// keeps it from firing again when the records change later.
      /// </summary>
      [FormerlySerializedAs("PlayOnStart")]

      [Header("Behaviour Settings")]
      [Tooltip("Play the turntable on start (default: false).")]
      [SerializeField]
      private bool playOnStart = false;

      /// <summary>
      /// When true, audio ending near the track's end or a turntable error moves on to another
      /// record in the last direction instead of stopping.
      /// </summary>
      [FormerlySerializedAs("PlayEndless")]
      [Tooltip("Enable endless play (default: true).")]
      [SerializeField]
      private bool playEndless = true;

      /// <summary>
      /// Chooses random order for the parameterless Next and Previous, for Play's fallback record
      /// and for the reselection after filter or record changes.
      /// </summary>
      [FormerlySerializedAs("PlayRandom")]
      [Tooltip("Plays the set in random order (default: false).")]
      [SerializeField]
      private bool playRandom = false;

      #endregion


      #region Properties

      /// <summary>The 'Turntable' for this scene.</summary>
      public Turntable Turntable
      {
         // Lazy lookup: while the field is null, each read retries Turntable.Instance. It returns
         // null only if that is also null.
         get
         {
            if (turntable == null)
            {
               turntable = Turntable.Instance;
            }

            return turntable;
         }
         set => turntable = value;
      }

      #endregion

      #region Events

      /// <summary>
      /// These serialized events are raised in this class only outside editor mode. The playback,
      /// audio and error events are handed to BasePlayer through the protected overrides further
      /// down.
      /// </summary>
      [Header("Events")] public PlaybackStartEvent OnPlaybackStarted;
      public PlaybackEndEvent OnPlaybackEnded;

      public AudioStartEvent OnAudioStarted;
      public AudioEndEvent OnAudioEnded;

      public RecordChangeEvent OnRecordChanged;
      public RecordsChangeEvent OnRecordsChanged;
      public FilterChangeEvent OnFilterChanged;

      public ErrorProviderEvent OnErrorProviderInfo;
      public ErrorEvent OnError;

      #endregion

      #region ISet

      #region Properties

      #region Player

      public BaseSet Set
      {
         get => set;
         set => set = value;
      }

      public RecordFilter Filter
      {
         get => filter;
         set => filter = value;
      }

      public bool PlayOnStart
      {
         get => playOnStart;
         set => playOnStart = value;
      }

      public bool PlayEndless
      {
         get => playEndless;
         set => playEndless = value;
      }

      public bool PlayRandom
      {
         get => playRandom;
         set => playRandom = value;
      }

      #endregion

      /// <summary>
      /// Without a set a new empty list is returned on each call, so adding to it changes nothing.
      /// </summary>
      public List<Record> Records => Set != null ? Set.Records : new List<Record>();

      public List<Record> RandomRecords => Set != null ? Set.RandomRecords : new List<Record>();

      /// <summary>
      /// False whenever no set is assigned, whatever the set's own state would be.
      /// </summary>
      public bool isReady => Set != null && Set.isReady;

      public double TotalPlaytime => Set != null ? Set.TotalPlaytime : 0;

      public long TotalSize => Set != null ? Set.TotalSize : 0;

      /// <summary>
      /// Without a set the getter reports 0 and the setter silently drops the value; the same holds
      /// for the random index below.
      /// </summary>
      public int CurrentRecordIndex
      {
         get => Set != null ? Set.CurrentRecordIndex : 0;
         set
         {
            if (Set != null)
            {
               Set.CurrentRecordIndex = value;
            }
         }
      }

      public int CurrentRandomRecordIndex
      {
         get => Set != null ? Set.CurrentRandomRecordIndex : 0;
         set
         {
            if (Set != null)
            {
               Set.CurrentRandomRecordIndex = value;
            }
         }
      }

      #endregion

      #region Public methods

      public void Load()
      {
         if (Set != null)
         {
            Set.Load();
         }
      }


      /// <summary>
      /// Returns null untouched when the component is inactive or disabled. Otherwise it records
      /// the direction for endless play and asks the set for the next record with the resolved
      /// filter. It puts that record on the turntable and calls Play. If Play is throttled, the
      /// record still changes but playback is not restarted.
      /// </summary>
      public Record Next(bool random, RecordFilter _filter = null)
      {
         if (this != null && !isActiveAndEnabled)
            return null;

         isDirectionNext = true;
         if (Set != null)
         {
            Turntable.Record = Set.Next(random, getFilter(_filter));
            Play();
         }

         return Turntable.Record;
      }

      /// <summary>
      /// Mirror of Next: it marks the direction as backwards, so playEndlessly keeps stepping to
      /// previous records after this.
      /// </summary>
      public Record Previous(bool random, RecordFilter _filter = null)
      {
         if (this != null && !isActiveAndEnabled)
            return null;

         isDirectionNext = false;
         if (Set != null)
         {
            Turntable.Record = Set.Previous(random, getFilter(_filter));
            Play();
         }

         return Turntable.Record;
      }


      /// <summary>
      /// Pure delegation; with no set assigned the call does nothing.
      /// </summary>
      public void RandomizeRecords(bool resetIndex = true)
      {
         if (Set != null)
         {
            Set.RandomizeRecords(resetIndex);
         }
      }

      /// <summary>
      /// All the query methods below pass their filter through getFilter. An explicit filter with
      /// no active filtering therefore falls back to the global one, or to null.
      /// </summary>
      public List<Record> GetRecords(bool random = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.GetRecords(random, getFilter(_filter)) : new List<Record>();
      }

      public int CountRecords(RecordFilter _filter = null)
      {
         return Set != null ? Set.CountRecords(getFilter(_filter)) : 0;
      }

      public double PlaytimeRecords(RecordFilter _filter = null)
      {
         return Set != null ? Set.PlaytimeRecords(getFilter(_filter)) : 0;
      }

      public long SizeRecords(RecordFilter _filter = null)
      {
         return Set != null ? Set.SizeRecords(getFilter(_filter)) : 0;
      }

      /// <summary>
      /// The index, including the default of -1, is passed to the set unchanged; onFilterChange and
      /// onRecordsChange call the set with -1 too.
      /// </summary>
      public Record RecordFromIndex(bool random = false, int index = -1, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordFromIndex(random, index, getFilter(_filter)) : null;
      }

      /// <summary>
      /// The hash code that onRecordChange sends through OnRecordChanged can be passed back here to
      /// look the record up again.
      /// </summary>
      public Record RecordFromHashCode(int hashCode)
      {
         return Set != null ? Set.RecordFromHashCode(hashCode) : null;
      }

      public List<Record> RecordsByFilePath(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByFilePath(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByName(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByName(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByTitle(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByTitle(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByArtist(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByArtist(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByAlbum(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByAlbum(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByGenre(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByGenre(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByRating(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByRating(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByYear(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByYear(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByDuration(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByDuration(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByFileSize(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByFileSize(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByFormat(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByFormat(desc, getFilter(_filter)) : new List<Record>();
      }

      #endregion

      #endregion

      #region BasePlayer

      #region Properties

      /// <summary>
      /// The BasePlayer properties below read and write the turntable directly, with no null check,
      /// so Turntable must resolve through the field or Instance.
      /// </summary>
      public override Record Record
      {
         get => Turntable.Record;
         set => Turntable.Record = value;
      }

      public override bool isLoop
      {
         get => Turntable.isLoop;
         set => Turntable.isLoop = value;
      }

      public override bool HandleFocus
      {
         get => Turntable.HandleFocus;
         set => Turntable.HandleFocus = value;
      }

      public override bool Caching
      {
         get => Turntable.Caching;
         set => Turntable.Caching = value;
      }

      public override bool Streaming
      {
         get => Turntable.Streaming;
         set => Turntable.Streaming = value;
      }

      public override int ChunkSize
      {
         get => Turntable.ChunkSize;
         set => Turntable.ChunkSize = value;
      }

      public override int CacheStreamSize
      {
         get => Turntable.CacheStreamSize;
         set => Turntable.CacheStreamSize = value;
      }

      public override int BufferSize
      {
         get => Turntable.BufferSize;
         set => Turntable.BufferSize = value;
      }

      public override bool CaptureDataStream
      {
         get => Turntable.CaptureDataStream;
         set => Turntable.CaptureDataStream = value;
      }

      public override bool ForceInternalMP3Codec
      {
         get => Turntable.ForceInternalMP3Codec;
         set => Turntable.ForceInternalMP3Codec = value;
      }

      public override bool ForceInternalOGGCodec
      {
         get => Turntable.ForceInternalOGGCodec;
         set => Turntable.ForceInternalOGGCodec = value;
      }

      /// <summary>
      /// The empty protected setter drops any value BasePlayer assigns; the getter always reads the
      /// turntable. Codec, BufferProgress, isAudioPlaying and DataStream follow the same rule.
      /// </summary>
      public override AudioSource Source
      {
         get => Turntable.Source;
         protected set { }
      }

      public override float Position
      {
         get => Turntable.Position;
         set => Turntable.Position = value;
      }

      public override int SamplePosition
      {
         get => Turntable.SamplePosition;
         set => Turntable.SamplePosition = value;
      }

      public override float Elapsed
      {
         get => Turntable.Elapsed;
         set => Turntable.Elapsed = value;
      }

      public override float Duration => Turntable.Duration;

      public override int Samples => Turntable.Samples;

      public override AudioCodec Codec
      {
         get => Turntable.Codec;
         protected set { }
      }

      public override float BufferProgress
      {
         get => Turntable.BufferProgress;
         protected set { }
      }

      public override bool isPlayback => Turntable.isPlayback;

      public override bool isAudioPlaying
      {
         get => Turntable.isAudioPlaying;
         protected set { }
      }

      public override bool isBuffering => Turntable.isBuffering;

      public override bool isPaused
      {
         get => Turntable.isPaused;
         set => Turntable.isPaused = value;
      }

      public override System.IO.Stream DataStream
      {
         get => Turntable.DataStream;
         protected set { }
      }

      public override int Channels => Turntable.Channels;

      public override int SampleRate => Turntable.SampleRate;

      public override float Volume
      {
         get => Turntable.Volume;
         set => Turntable.Volume = value;
      }

      public override float Pitch
      {
         get => Turntable.Pitch;
         set => Turntable.Pitch = value;
      }

      public override float StereoPan
      {
         get => Turntable.StereoPan;
         set => Turntable.StereoPan = value;
      }

      public override bool isMuted
      {
         get => Turntable.isMuted;
         set => Turntable.isMuted = value;
      }

      public override List<Record> PlayedRecords => Turntable.PlayedRecords;

      /// <summary>
      /// Hands the serialized UnityEvents to BasePlayer, so base callbacks such as onAudioStart
      /// raise the inspector-wired listeners.
      /// </summary>
      protected override PlaybackStartEvent onPlaybackStarted => OnPlaybackStarted;
      protected override PlaybackEndEvent onPlaybackEnded => OnPlaybackEnded;

      protected override AudioStartEvent onAudioStarted => OnAudioStarted;
      protected override AudioEndEvent onAudioEnded => OnAudioEnded;

      protected override ErrorEvent onError => OnError;

      #endregion

      #region Public methods

      /// <summary>
      /// Throttled start: lastPlaytime begins at float.MinValue, so the first call always passes.
      /// After a call at time t, any call before t + PLAY_CALL_SPEED only logs a warning and
      /// changes nothing.
      /// </summary>
      public override void Play()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         float time = Time.realtimeSinceStartup;
         if (lastPlaytime + Constants.PLAY_CALL_SPEED < time)
         {
            lastPlaytime = time;
            // Stopping first halts the current audio and sets stopped. That flag is cleared again
            // below only after a playable record is in place.
            Stop();

            // A record counts as unplayable when it is null or has neither a file path nor a clip.
            // Only then is the next record pulled from the set, if there is one, using the global
            // filter and the current random setting.
            if (Set != null && (Turntable.Record == null || string.IsNullOrEmpty(Turntable.Record.FilePath) && Turntable.Record.Clip == null))
            {
               Turntable.Record = Set.Next(playRandom, getFilter());
            }

            // Cleared before the deferred start, so play() goes ahead unless Stop runs again
            // during the delay.
            stopped = false;

            // In editor mode a record may be selected, but nothing is started.
            if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
            {
               // The string name targets the private play method, which runs INVOKE_DELAY seconds
               // later on this component.
               Invoke("play", Constants.INVOKE_DELAY);
            }
         }
         else
            Debug.LogWarning("'Play' called too fast - please slow down!", this);
      }

      /// <summary>
      /// Uses playRandom and no explicit filter, so the global filter applies.
      /// </summary>
      public override void Next()
      {
         Next(playRandom);
      }

      public override void Previous()
      {
         Previous(playRandom);
      }

      /// <summary>
      /// Pause and the other simple commands below skip the active check that Play and Stop make
      /// and go straight to the turntable.
      /// </summary>
      public override void Pause()
      {
         Turntable.Pause();
      }

      public override void UnPause()
      {
         Turntable.UnPause();
      }

      /// <summary>
      /// Sets stopped even when no turntable resolves. That cancels a pending deferred start and
      /// blocks playEndlessly.
      /// </summary>
      public override void Stop()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         if (Turntable != null)
            Turntable.Stop();

         stopped = true;
      }

      public override void Restart()
      {
         Turntable.Restart();
      }

      public override void Mute()
      {
         Turntable.Mute();
      }

      public override void UnMute()
      {
         Turntable.UnMute();
      }

      #endregion

      #endregion


      #region Event-trigger methods

      /// <summary>
      /// Plain C# events for code subscribers. Unlike the UnityEvents above, they are raised in
      /// editor mode as well.
      /// </summary>
      public event RecordChange OnRecordChange;

      public event FilterChange OnFilterChange;

      public event RecordsChange OnRecordsChange;

      public event ErrorProvider OnErrorProvider;

      #endregion

      #region Private variables

      /// <summary>
      /// Starts true, so an error or audio end before the first Play never triggers endless
      /// continuation.
      /// </summary>
      private bool stopped = true;
      private bool playedOnStart = false;
      /// <summary>
      /// float.MinValue guarantees the first Play passes the throttle whatever realtimeSinceStartup
      /// is.
      /// </summary>
      private float lastPlaytime = float.MinValue;

      /// <summary>
      /// Last direction chosen by Next or Previous; playEndlessly repeats it.
      /// </summary>
      private bool isDirectionNext = true;

      /// <summary>
      /// Snapshot of the global filter made with the RecordFilter copy constructor. Update compares
      /// the live filter against it, then retakes it after firing onFilterChange.
      /// </summary>
      private RecordFilter currentFilter = null;

      #endregion


      #region MonoBehaviour methods

      // Start is called before the first frame update
      void Start()
      {
         // Both are required: if either is missing, no event at all is subscribed. Outside editor
         // mode an error is logged, and because of ExecuteInEditMode this also runs in the editor.
         if (Turntable != null && Set != null)
         {
            Turntable.OnPlaybackStart += onPlaybackStart;
            Turntable.OnPlaybackEnd += onPlaybackEnd;
            Turntable.OnAudioStart += onAudioStart;
            Turntable.OnAudioEnd += onAudioEnd;
            Turntable.OnAudioPlayTimeUpdate += onAudioPlayTimeUpdate;
            Turntable.OnBufferingStart += onBufferingStart;
            Turntable.OnBufferingEnd += onBufferingEnd;
            Turntable.OnBufferingProgressUpdate += onBufferingProgressUpdate;
            Turntable.OnErrorInfo += onErrorInfo;

            Set.OnFilterChange += onFilterChange;
            Set.OnRecordsChange += onRecordsChange;
            Set.OnErrorProvider += onErrorProvider;
         }
         else if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
         {
            Debug.LogError("'Set' or 'Turntable' are null!", this);
         }


         // The snapshot is taken silently, so the first Update finds no difference and fires no
         // filter change.
         if (filter != null)
         {
            currentFilter = new RecordFilter(filter);
         }
      }

      // Update is called once per frame
      void Update()
      {
         // Three cases trigger a change. The filter was removed, it was newly assigned (covered
         // explicitly, because currentFilter?.Equals yields null, not false, when currentFilter is
         // null), or it no longer equals the snapshot.
         if (filter == null && currentFilter != null)
         {
            currentFilter = null;
            onFilterChange();
         }
         else if ((filter != null && currentFilter == null) || (currentFilter?.Equals(filter) == false))
         {
            currentFilter = new RecordFilter(filter);
            onFilterChange();
         }
      }

      /// <summary>
      /// Checks the backing fields rather than the properties, so no Instance lookup happens during
      /// teardown. Removing a handler that Start never added is harmless for C# events.
      /// </summary>
      void OnDestroy()
      {
         if (turntable != null)
         {
            Turntable.OnPlaybackStart -= onPlaybackStart;
            Turntable.OnPlaybackEnd -= onPlaybackEnd;
            Turntable.OnAudioStart -= onAudioStart;
            Turntable.OnAudioEnd -= onAudioEnd;
            Turntable.OnAudioPlayTimeUpdate -= onAudioPlayTimeUpdate;
            Turntable.OnBufferingStart -= onBufferingStart;
            Turntable.OnBufferingEnd -= onBufferingEnd;
            Turntable.OnBufferingProgressUpdate -= onBufferingProgressUpdate;
            Turntable.OnErrorInfo -= onErrorInfo;
         }

         if (set != null)
         {
            Set.OnFilterChange -= onFilterChange;
            Set.OnRecordsChange -= onRecordsChange;
            Set.OnErrorProvider -= onErrorProvider;
         }
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Target of the delayed Invoke from Play.
      /// </summary>
      private void play()
      {
         // A Stop during the start delay cancels the deferred start.
         if (!stopped)
            Turntable.Play();
      }

      /// <summary>
      /// Example: an explicit filter whose isFiltering is false, with a global filter whose
      /// isFiltering is true, returns the global filter. If both are inactive, null is returned, so
      /// the set never receives an inactive filter.
      /// </summary>
      private RecordFilter getFilter(RecordFilter _filter = null)
      {
         if (_filter?.isFiltering == true)
            return _filter;
         else if (filter?.isFiltering != true)
            return null;

         return filter;
      }

      /// <summary>
      /// Called at audio end or, delayed, after an error. It goes through Next or Previous, so it
      /// is subject to the active check and the Play throttle.
      /// </summary>
      private void playEndlessly()
      {
         if (!stopped && playEndless)
         {
            // Debug output only when Config.DEBUG is set.
            if (Config.DEBUG)
               Debug.Log("Endless: ", this);

            if (isDirectionNext)
               Next(playRandom);
            else
               Previous(playRandom);
         }
      }

      #endregion


      #region Callback methods

      /// <summary>
      /// The record change is reported before the base class raises the audio-start events.
      /// </summary>
      protected override void onAudioStart(Record record)
      {
         onRecordChange(record);

         base.onAudioStart(record);
      }

      /// <summary>
      /// Endless play continues only when the turntable's Position is above 0.998 at audio end, so
      /// an end reported below that does not advance. The base audio-end events are raised either
      /// way.
      /// </summary>
      protected override void onAudioEnd(Record record)
      {
         if (Turntable.Position > 0.998f)
            playEndlessly();

         base.onAudioEnd(record);
      }

      /// <summary>
      /// The base error handling runs first, so error listeners are notified before the player
      /// skips or stops.
      /// </summary>
      protected override void onErrorInfo(Record record, string info)
      {
         base.onErrorInfo(record, info);

         // After an error the player either skips to the next record in the current direction or
         // stops. Without this step, a failing record would halt endless play silently. The skip
         // waits Constants.PLAY_CALL_SPEED, so the throttle in Play does not drop it.
         if (playEndless)
            Invoke(nameof(playEndlessly), Constants.PLAY_CALL_SPEED);
         else
            Stop();
      }

      /// <summary>
      /// Raised when audio starts. The UnityEvent receives artist, title and hash code outside
      /// editor mode, and the C# event receives the record itself.
      /// </summary>
      protected virtual void onRecordChange(Record newRecord)
      {
         if (Config.DEBUG)
            Debug.Log("onRecordChange: " + newRecord, this);

         if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
         {
            OnRecordChanged?.Invoke(newRecord.Artist, newRecord.Title, newRecord.GetHashCode());
         }

         OnRecordChange?.Invoke(newRecord);
      }

      /// <summary>
      /// Reselects the record from the set with index -1 and the resolved filter, then notifies
      /// listeners. The turntable keeps its record when no set is assigned.
      /// </summary>
      protected virtual void onFilterChange()
      {
         if (Config.DEBUG)
            Debug.Log("onFilterChange SP", this);

         if (Set != null)
            Turntable.Record = Set.RecordFromIndex(playRandom, -1, getFilter());

         if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
         {
            OnFilterChanged?.Invoke();
         }

         OnFilterChange?.Invoke();
      }

      /// <summary>
      /// Subscribed only when Start found a set, which is why Set is used here without a null
      /// check. Play-on-start waits for this callback, so auto-play begins once the set has
      /// reported its records.
      /// </summary>
      protected virtual void onRecordsChange()
      {
         if (Config.DEBUG)
            Debug.Log("onRecordsChange SP", this);

         Turntable.Record = Set.RecordFromIndex(playRandom, -1, getFilter());

         if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
         {
            if (playOnStart && !playedOnStart)
            {
               playedOnStart = true;
               Play();
            }
         }

         if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
         {
            OnRecordsChanged?.Invoke();
         }

         OnRecordsChange?.Invoke();
      }

      /// <summary>
      /// Passes the set's error text through unchanged: to the UnityEvent outside editor mode, and
      /// to the C# event always.
      /// </summary>
      protected virtual void onErrorProvider(string info)
      {
         if (Config.DEBUG)
            Debug.Log("onErrorProvider: " + info, this);

         if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
         {
            OnErrorProviderInfo?.Invoke(info);
         }

         OnErrorProvider?.Invoke(info);
      }

      #endregion
   }
}
