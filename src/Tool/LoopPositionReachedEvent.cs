/*
 * Parameterless serializable UnityEvent, so loop callbacks can be wired up in the Inspector.
 */
using UnityEngine.Events;

namespace Crosstales.DJ.Tool
{
   [System.Serializable]
   public class LoopPositionReachedEvent : UnityEvent {}
}
