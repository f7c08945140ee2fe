// Stand-in for the game engine (not the engine itself): the frame loop that the host program drives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
   /// <summary>Runs the frames of the scene: Starts, FixedUpdate, Update, coroutines, Invokes, audio and destroys.</summary>
   public static class Engine
   {
      #region Variables

      internal sealed class PendingInvoke
      {
         public MonoBehaviour Target;
         public MethodInfo Method;
         public float Due;
      }

      internal static readonly List<GameObject> objects = new List<GameObject>();
      internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
      internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
      private static readonly List<Object> pendingDestroys = new List<Object>();
      private static readonly HashSet<Assembly> initialized = new HashSet<Assembly>();
      private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
      private static readonly Stopwatch clock = Stopwatch.StartNew();
      private static double lastFrame;

      /// <summary>Real milliseconds between two frames of RunFor and RunUntil.</summary>
      public const int FRAME_PAUSE = 4;

      #endregion


      #region Public methods

      /// <summary>Runs one frame.</summary>
      public static void Frame()
      {
         double now = clock.Elapsed.TotalSeconds;
         Time.deltaTime = (float)Math.Min(now - lastFrame, Time.maximumDeltaTime);
         Time.time += Time.deltaTime;
         Time.frameCount++;
         lastFrame = now;

         foreach (Behaviour behaviour in liveBehaviours().Where(b => !b.started && b.isActiveAndEnabled))
         {
            behaviour.started = true;
            send(behaviour, "Start");
         }

         // Called exactly once per frame here, whereas Unity calls FixedUpdate on a fixed
         // timestep, so zero or several times in a frame.
         foreach (Behaviour behaviour in liveBehaviours().Where(b => b.started && b.isActiveAndEnabled))
            send(behaviour, "FixedUpdate");

         foreach (Behaviour behaviour in liveBehaviours().Where(b => b.started && b.isActiveAndEnabled))
            send(behaviour, "Update");

         // Coroutines step after every Update of the frame. A routine created during this loop
         // waits for the next frame, since the loop runs over a copy of the list.
         foreach (Coroutine coroutine in coroutines.ToList())
         {
            if (!coroutine.Done)
               step(coroutine);
         }

         coroutines.RemoveAll(c => c.Done);

         foreach (PendingInvoke invoke in invokes.Where(i => i.Due <= Time.time).ToList())
         {
            invokes.Remove(invoke);

            if (invoke.Target != null)
               call(invoke.Target, invoke.Method);
         }

         // Playback only moves on when a frame runs, by that frame's clamped delta time, whereas
         // Unity plays audio on its own, apart from the frame loop.
         foreach (AudioSource source in liveComponents().OfType<AudioSource>())
            source.advance(Time.deltaTime);

         foreach (Object obj in pendingDestroys.ToList())
            destroyNow(obj);

         pendingDestroys.Clear();
      }

      /// <summary>Runs frames for the given real time.</summary>
      public static void RunFor(float seconds)
      {
         RunUntil(() => false, seconds);
      }

      /// <summary>Runs frames until the condition holds or the time-out (real seconds) has passed.</summary>
      /// <returns>True if the condition holds.</returns>
      public static bool RunUntil(Func<bool> condition, float timeout = 10f)
      {
         Stopwatch sw = Stopwatch.StartNew();

         while (!condition())
         {
            if (sw.Elapsed.TotalSeconds > timeout)
               return false;

            Thread.Sleep(FRAME_PAUSE);
            Frame();
         }

         return true;
      }

      /// <summary>Tells every active script that the application gained or lost the focus.</summary>
      public static void Focus(bool hasFocus)
      {
         foreach (Behaviour behaviour in liveBehaviours())
            send(behaviour, "OnApplicationFocus", hasFocus);
      }

      /// <summary>Destroys the whole scene and starts a new session.</summary>
      public static void Reset()
      {
         // Scripts may make new objects while they are destroyed (e.g. a singleton), so this repeats.
         for (int ii = 0; ii < 3 && objects.Count > 0; ii++)
         {
            foreach (GameObject go in objects.ToList())
               destroyNow(go);
         }

         objects.Clear();
         coroutines.Clear();
         invokes.Clear();
         pendingDestroys.Clear();
         initialized.Clear();
         Application.runInBackground = false;
         lastFrame = clock.Elapsed.TotalSeconds;
      }

      #endregion


      #region Internal methods

      internal static IEnumerable<Component> liveComponents() => objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).Where(c => !c.destroyed).ToList();

      private static IEnumerable<Behaviour> liveBehaviours() => liveComponents().OfType<Behaviour>().Where(b => b.awakened).ToList();

      internal static void quit()
      {
         foreach (Behaviour behaviour in liveBehaviours())
            send(behaviour, "OnApplicationQuit");

         foreach (GameObject go in objects.ToList())
            destroyNow(go);
      }

      internal static void runInitializers(Assembly assembly)
      {
         if (!initialized.Add(assembly))
            return;

         foreach (MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
         {
            if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
               method.Invoke(null, null);
         }
      }

      internal static void awake(Behaviour behaviour)
      {
         if (!behaviour.awakened)
         {
            behaviour.awakened = true;
            send(behaviour, "Awake");
         }

         if (behaviour.enabled && behaviour.gameObject.activeSelf && !behaviour.destroyed)
            send(behaviour, "OnEnable");
      }

      /// <summary>Finds a method by name and parameters on the most derived class declaring it, any visibility.</summary>
      internal static MethodInfo findMethod(Type type, string name, Type[] parameters)
      {
         if (methods.TryGetValue((type, name + parameters.Length), out MethodInfo result))
            return result;

         for (Type t = type; t != null && result == null; t = t.BaseType)
            result = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);

         methods[(type, name + parameters.Length)] = result;

         return result;
      }

      /// <summary>Sends an engine message to a script, if it declares it.</summary>
      internal static void send(Behaviour behaviour, string message, params object[] args)
      {
         MethodInfo method = findMethod(behaviour.GetType(), message, args.Select(a => a.GetType()).ToArray());

         if (method != null)
            call(behaviour, method, args);
      }

      private static void call(Behaviour target, MethodInfo method, params object[] args)
      {
         try
         {
            method.Invoke(target, args);
         }
         catch (TargetInvocationException ex)
         {
            Debug.LogException(ex.InnerException, target);
         }
      }

      /// <summary>Runs a coroutine to its next yield, unless it waits for an operation or another coroutine.</summary>
      internal static void step(Coroutine coroutine)
      {
         // Only an unfinished AsyncOperation or Coroutine holds a routine back. Any other yielded
         // value, null included, lets it go on in the next frame.
         if ((coroutine.WaitFor is AsyncOperation op && !op.isDone) || (coroutine.WaitFor is Coroutine other && !other.Done))
            return;

         try
         {
            if (coroutine.Routine.MoveNext())
            {
               coroutine.WaitFor = coroutine.Routine.Current;
               return;
            }
         }
         catch (Exception ex)
         {
            Debug.LogException(ex, coroutine.Owner);
         }

         coroutine.Done = true;
      }

      internal static void stopCoroutines(Behaviour owner)
      {
         foreach (Coroutine coroutine in coroutines.Where(c => c.Owner == (object)owner))
            coroutine.Done = true;
      }

      internal static void destroyLater(Object obj)
      {
         if (!pendingDestroys.Contains(obj))
            pendingDestroys.Add(obj);
      }

      private static void destroyNow(Object obj)
      {
         if (obj.destroyed)
            return;

         if (obj is GameObject go)
         {
            foreach (Component component in go.components.ToList())
               destroyNow(component);

            objects.Remove(go);
         }
         else if (obj is Behaviour behaviour && behaviour.awakened)
         {
            if (behaviour.enabled && behaviour.gameObject.activeSelf)
               send(behaviour, "OnDisable");

            send(behaviour, "OnDestroy");
            stopCoroutines(behaviour);
            invokes.RemoveAll(i => i.Target == (object)behaviour);
         }

         obj.destroyed = true;
      }

      #endregion
   }
}
