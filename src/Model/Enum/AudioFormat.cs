namespace Crosstales.DJ.Model.Enum
{
   /// <summary>All available audio formats.</summary>
   public enum AudioFormat
   {
      MP3,
      OGG,
      WAV,
      AIFF,
      XM,
      IT,
      MOD,
      S3M,
      /// <summary>
      /// UNKNOWN is last, with the value 8.
      /// </summary>
      UNKNOWN
   }
}
