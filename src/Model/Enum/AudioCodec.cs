namespace Crosstales.DJ.Model.Enum
{
   /// <summary>All available audio codecs.</summary>
   public enum AudioCodec
   {
      FMOD,
      MP3_NAudio,
      MP3_CTNLayer,
      OGG_NVorbis
   }
}
