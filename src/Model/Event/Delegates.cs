namespace Crosstales.DJ.Model.Event
{
   #region Delegates

   /// <summary>Playback of a record started.</summary>
   public delegate void PlaybackStart(Record record);

   /// <summary>Playback of a record ended.</summary>
   public delegate void PlaybackEnd(Record record);

   /// <summary>Buffering of a record started.</summary>
   public delegate void BufferingStart(Record record);

   /// <summary>Buffering of a record ended.</summary>
   public delegate void BufferingEnd(Record record);

   /// <summary>Buffering progress of a record changed.</summary>
   public delegate void BufferingProgressUpdate(Record record, float progress);

   /// <summary>Audio of a record started.</summary>
   public delegate void AudioStart(Record record);

   /// <summary>Audio of a record ended.</summary>
   public delegate void AudioEnd(Record record);

   /// <summary>A loop position was reached (the loop point is null for the player's own loop).</summary>
   public delegate void LoopPositionReached(Record record, LoopPoint loopPoint);

   /// <summary>Play time of a record changed.</summary>
   public delegate void AudioPlayTimeUpdate(Record record, float playtime);

   /// <summary>An error occurred while playing a record.</summary>
   public delegate void ErrorInfo(Record record, string info);

   /// <summary>The current record changed.</summary>
   public delegate void RecordChange(Record record);

   /// <summary>The records changed.</summary>
   public delegate void RecordsChange();

   /// <summary>The filter changed.</summary>
   public delegate void FilterChange();

   /// <summary>A provider reported an error.</summary>
   public delegate void ErrorProvider(string info);

   /// <summary>A record was cached.</summary>
   public delegate void Cached(Record record);

   #endregion
}
