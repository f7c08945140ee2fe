// Stand-in for the one member that the maker's NVorbis fork adds and the Turntable calls.
namespace Crosstales.NVorbis
{
   public static class Mdct
   {
      /// <summary>The served NVorbis 0.10.5 keeps no shared setup cache, so there is nothing to clear.</summary>
      public static void ClearSetupCache()
      {
      }
   }
}
