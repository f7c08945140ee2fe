/*
 * Abstract MonoBehaviour base for audio players. Subclasses supply the playback state and the
 * Play, Stop, Pause and Mute operations, and this class adds toggle helpers and the protected
 * notification methods that subclasses call to raise events. Each notification logs when
 * Config.DEBUG is set. For playback start and end, audio start and end, and errors, it invokes a
 * serializable UnityEvent with artist, title and hash code outside editor mode, then raises the
 * matching C# event with the Record itself. Two static counters are shared by every player and
 * back isAnyPlayback and isAnyAudioPlaying, and their protected properties clamp them at zero.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Model.Event;
using Crosstales.Common.Util;
using System.IO;

namespace Crosstales.DJ
{
    /// <summary>Abstract player class.</summary>
    public abstract class BasePlayer : MonoBehaviour, IPlayer
    {
        #region Variables

        /// <summary>
        /// Shared by all player instances; written only through playCounter, which keeps it
        /// non-negative, and read by isAnyPlayback.
        /// </summary>
        private static int playCount = 0;
        /// <summary>
        /// Same arrangement as playCount, but through audioCounter and read by isAnyAudioPlaying.
        /// </summary>
        private static int audioCount = 0;

        #endregion Variables

        #region Events

        /// <summary>Event for OnPlaybackStart.</summary>
        public event PlaybackStart OnPlaybackStart;

        /// <summary>Event for OnPlaybackEnd.</summary>
        public event PlaybackEnd OnPlaybackEnd;

        /// <summary>Event for OnBufferingStart.</summary>
        public event BufferingStart OnBufferingStart;

        /// <summary>Event for OnBufferingEnd.</summary>
        public event BufferingEnd OnBufferingEnd;

        /// <summary>Event for OnBufferingProgressUpdate.</summary>
        public event BufferingProgressUpdate OnBufferingProgressUpdate;

        /// <summary>Event for OnAudioStart.</summary>
        public event AudioStart OnAudioStart;

        /// <summary>Event for OnAudioEnd.</summary>
        public event AudioEnd OnAudioEnd;

        /// <summary>Event for OnLoopPositionReached.</summary>
        public event LoopPositionReached OnLoopPositionReached;

        /// <summary>Event for OnAudioPlayTimeUpdate.</summary>
        public event AudioPlayTimeUpdate OnAudioPlayTimeUpdate;

        /// <summary>Event for OnErrorInfo.</summary>
        public event ErrorInfo OnErrorInfo;

        #endregion Events

        #region Abstract properties

        /// <summary>
        /// These getters supply the inspector-assignable UnityEvents that the notification methods
        /// invoke; a null return is tolerated because every call goes through ?.Invoke.
        /// </summary>
        protected abstract PlaybackStartEvent onPlaybackStarted { get; }
        protected abstract PlaybackEndEvent onPlaybackEnded { get; }
        protected abstract AudioStartEvent onAudioStarted { get; }
        protected abstract AudioEndEvent onAudioEnded { get; }
        protected abstract ErrorEvent onError { get; }

        public abstract Record Record { get; set; }

        public abstract bool isLoop { get; set; }
        public abstract bool HandleFocus { get; set; }
        public abstract bool Caching { get; set; }

        public abstract bool Streaming { get; set; }
        public abstract int ChunkSize { get; set; }

        /// <summary>Stream cache size in byte.</summary>
        public abstract int CacheStreamSize { get; set; }

        /// <summary>Streaming cache buffer size in bytes.</summary>
        public abstract int BufferSize { get; set; }

        /// <summary>Captures the current audio data stream.</summary>
        public abstract bool CaptureDataStream { get; set; }
        public abstract bool ForceInternalMP3Codec { get; set; }
        public abstract bool ForceInternalOGGCodec { get; set; }

        public abstract AudioSource Source { get; protected set; }

        public abstract float Position { get; set; }
        public abstract int SamplePosition { get; set; }
        public abstract float Elapsed { get; set; }

        public abstract float Duration { get; }

        public abstract int Samples { get; }

        public abstract AudioCodec Codec { get; protected set; }

        public abstract float BufferProgress { get; protected set; }

        public abstract bool isBuffering { get; }

        public abstract bool isPlayback { get; }

        public abstract bool isAudioPlaying { get; protected set; }

        public abstract bool isPaused { get; set; }

        public abstract Stream DataStream { get; protected set; }

        public abstract int Channels { get; }
        public abstract int SampleRate { get; }

        public abstract float Volume { get; set; }
        public abstract float Pitch { get; set; }
        public abstract float StereoPan { get; set; }

        public abstract bool isMuted { get; set; }

        public abstract System.Collections.Generic.List<Record> PlayedRecords { get; }

        #endregion Abstract properties

        #region Static properties

        /// <summary>Checks if any playback is playing on the current scene.</summary>
        /// <returns>True if any playback is playing on the current scene.</returns>
        public static bool isAnyPlayback => playCounter > 0;

        /// <summary>Checks if any audio is playing on the current scene.</summary>
        /// <returns>True if any audio is playing on the current scene.</returns>
        public static bool isAnyAudioPlaying => audioCounter > 0;

        protected static int playCounter
        {
            get => playCount;
            // Negative values are clamped, so a counter at 0 that is decremented stays 0 and the
            // next increment makes it 1 rather than 0.
            set => playCount = value < 0 ? 0 : value;
        }

        protected static int audioCounter
        {
            get => audioCount;
            set => audioCount = value < 0 ? 0 : value;
        }

        #endregion Static properties

        #region Abstract methods

        public abstract void Play();
        public abstract void Next();
        public abstract void Previous();

        public abstract void Pause();
        public abstract void UnPause();

        public abstract void Stop();
        public abstract void Restart();
        public abstract void Mute();
        public abstract void UnMute();

        #endregion Abstract methods

        #region Public methods

        /// <summary>
        /// The choice rests on the subclass's isPlayback, so that property must reflect the live
        /// state; while playing this stops, otherwise it plays.
        /// </summary>
        public virtual void PlayOrStop()
        {
            if (isPlayback)
            {
                Stop();
            }
            else
            {
                Play();
            }
        }

        /// <summary>
        /// Decides by isPaused alone, not isPlayback, so calling it while nothing plays calls
        /// Pause.
        /// </summary>
        public virtual void PauseOrUnPause()
        {
            if (isPaused)
            {
                UnPause();
            }
            else
            {
                Pause();
            }
        }

        /// <summary>
        /// Decides by isMuted, so the subclass's isMuted getter determines whether Mute or UnMute
        /// runs.
        /// </summary>
        public virtual void MuteOrUnMute()
        {
            if (isMuted)
            {
                UnMute();
            }
            else
            {
                Mute();
            }
        }
        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Order is debug log, then the UnityEvent, then the C# event; the UnityEvent gets the
        /// record's artist, title and GetHashCode() as an int identifier, while C# subscribers get
        /// the Record object.
        /// </summary>
        protected virtual void onPlaybackStart(Record record)
        {
            if (Config.DEBUG)
                Debug.Log("onPlaybackStart: " + record, this);

            // In editor mode only the serialized UnityEvent is skipped; the C# event below still
            // fires.
            if (!BaseHelper.isEditorMode)
                onPlaybackStarted?.Invoke(record.Artist, record.Title, record.GetHashCode());

            OnPlaybackStart?.Invoke(record);
        }

        protected virtual void onPlaybackEnd(Record record)
        {
            if (Config.DEBUG)
                Debug.Log("onPlaybackEnd: " + record, this);

            if (!BaseHelper.isEditorMode)
                onPlaybackEnded?.Invoke(record.Artist, record.Title, record.GetHashCode());

            OnPlaybackEnd?.Invoke(record);
        }

        /// <summary>
        /// Buffering notifications have no UnityEvent counterpart and reach only C# subscribers.
        /// </summary>
        protected virtual void onBufferingStart(Record record)
        {
            if (Config.DEBUG)
                Debug.Log("onBufferingStart: " + record, this);

            OnBufferingStart?.Invoke(record);
        }

        protected virtual void onBufferingEnd(Record record)
        {
            if (Config.DEBUG)
                Debug.Log("Buffering ended", this);

            OnBufferingEnd?.Invoke(record);
        }

        /// <summary>
        /// Unlike the start and end notifications, this one and the play-time update neither log
        /// nor invoke a UnityEvent; they only forward to the C# event.
        /// </summary>
        protected virtual void onBufferingProgressUpdate(Record record, float progress)
        {
            OnBufferingProgressUpdate?.Invoke(record, progress);
        }

        protected virtual void onAudioStart(Record record)
        {
            if (Config.DEBUG)
                Debug.Log("onAudioStart: " + record, this);

            if (!BaseHelper.isEditorMode)
                onAudioStarted?.Invoke(record.Artist, record.Title, record.GetHashCode());

            OnAudioStart?.Invoke(record);
        }

        protected virtual void onAudioEnd(Record record)
        {
            if (Config.DEBUG)
                Debug.Log("onAudioEnd: " + record, this);

            if (!BaseHelper.isEditorMode)
                onAudioEnded?.Invoke(record.Artist, record.Title, record.GetHashCode());

            OnAudioEnd?.Invoke(record);
        }

        /// <summary>
        /// lp defaults to null, so subscribers may receive a null LoopPoint, and the debug line
        /// then shows nothing after the dash because concatenating null yields an empty string.
        /// </summary>
        protected virtual void onLoopPositionReached(Record record, LoopPoint lp = null)
        {
            if (Config.DEBUG)
                Debug.Log("onLoopPositionReached: " + record + " - " + lp, this);

            OnLoopPositionReached?.Invoke(record, lp);
        }

        protected virtual void onAudioPlayTimeUpdate(Record record, float playtime)
        {
            OnAudioPlayTimeUpdate?.Invoke(record, playtime);
        }

        /// <summary>
        /// Only this notification checks record for null: with a null record the UnityEvent is
        /// skipped, but OnErrorInfo is still raised with that null record; ErrorEvent carries info
        /// as a fourth string argument.
        /// </summary>
        protected virtual void onErrorInfo(Record record, string info)
        {
            if (Config.DEBUG)
            {
                Debug.LogWarning($"onErrorInfo: {record} - {info}", this);
            }

            if (!BaseHelper.isEditorMode && record != null)
                onError?.Invoke(record.Artist, record.Title, record.GetHashCode(), info);

            OnErrorInfo?.Invoke(record, info);
        }
        #endregion Protected methods
    }

    #region Event classes

    /// <summary>Serializable event for "OnPlaybackStart".</summary>
    [Serializable]
    public class PlaybackStartEvent : UnityEvent<string, string, int> { }

    /// <summary>Serializable event for "OnPlaybackEnd".</summary>
    [Serializable]
    public class PlaybackEndEvent : UnityEvent<string, string, int> { }

    /// <summary>Serializable event for "OnAudioStart".</summary>
    [Serializable]
    public class AudioStartEvent : UnityEvent<string, string, int> { }

    /// <summary>Serializable event for "OnAudioEnd".</summary>
    [Serializable]
    public class AudioEndEvent : UnityEvent<string, string, int> { }

    /// <summary>Serializable event for "OnError".</summary>
    [Serializable]
    public class ErrorEvent : UnityEvent<string, string, int, string> { }

    /// <summary>Serializable event for "OnRecordChange".</summary>
    [Serializable]
    public class RecordChangeEvent : UnityEvent<string, string, int> { }

    /// <summary>Serializable event for "OnRecordsChange".</summary>
    [Serializable]
    public class RecordsChangeEvent : UnityEvent { }

    /// <summary>Serializable event for "OnErrorProvider".</summary>
    [Serializable]
    public class ErrorProviderEvent : UnityEvent<string> { }

    /// <summary>Serializable event for "OnFilterChange".</summary>
    [Serializable]
    public class FilterChangeEvent : UnityEvent { }

    #endregion Event classes
}
