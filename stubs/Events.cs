// Stand-in for the game engine (not the engine itself): events that scripts and the inspector wire up.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
   public delegate void UnityAction();

   public delegate void UnityAction<T0>(T0 arg0);

   public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

   public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

   /// <summary>Base of all events: the listeners, called in the order they were added.</summary>
   [Serializable]
   public abstract class UnityEventBase<TAction> where TAction : Delegate
   {
      /// <summary>
      /// Only listeners added at run time exist here, whereas Unity events also call the listeners
      /// wired up in the inspector.
      /// </summary>
      protected readonly List<TAction> listeners = new List<TAction>();

      public void AddListener(TAction call) => listeners.Add(call);

      public void RemoveListener(TAction call) => listeners.Remove(call);
   }

   [Serializable]
   public class UnityEvent : UnityEventBase<UnityAction>
   {
      public void Invoke() => Array.ForEach(listeners.ToArray(), call => call());
   }

   [Serializable]
   public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
   {
      public void Invoke(T0 arg0) => Array.ForEach(listeners.ToArray(), call => call(arg0));
   }

   [Serializable]
   public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
   {
      public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Array.ForEach(listeners.ToArray(), call => call(arg0, arg1, arg2));
   }

   [Serializable]
   public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
   {
      public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Array.ForEach(listeners.ToArray(), call => call(arg0, arg1, arg2, arg3));
   }
}
