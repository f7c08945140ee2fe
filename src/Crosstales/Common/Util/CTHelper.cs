namespace Crosstales.Common.Util
{
   /// <summary>Runs coroutines for classes that are no behaviours.</summary>
   public class CTHelper : Singleton<CTHelper>
   {
   }
}
