// Stand-in for the game engine (not the engine itself): the UI components of the ping screen.
using UnityEngine.Events;

namespace UnityEngine.UI
{
   public class Text : MonoBehaviour
   {
      public string text { get; set; } = string.Empty;
   }

   public class InputField : MonoBehaviour
   {
      public string text { get; set; } = string.Empty;
   }

   public class Button : MonoBehaviour
   {
      public class ButtonClickedEvent : UnityEvent
      {
      }

      public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
   }
}
