// Stand-in for the game engine (not the engine itself): the object model that the scripts run on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
   /// <summary>Base of all engine objects; a destroyed object compares equal to null.</summary>
   public class Object
   {
      #region Variables

      /// <summary>
      /// Unlike Unity, whose activeInHierarchy also needs every parent active, this stub has no
      /// parents, so it is just activeSelf and not destroyed.
      /// </summary>
      internal bool destroyed;

      #endregion


      #region Properties

      public string name { get; set; } = string.Empty;

      #endregion


      #region Public methods

      public static void Destroy(Object obj)
      {
         if (obj != null)
            Engine.destroyLater(obj);
      }

      public static Object FindObjectOfType(Type type)
      {
         return Engine.liveComponents().FirstOrDefault(type.IsInstanceOfType);
      }

      public static T FindObjectOfType<T>() where T : Object
      {
         return (T)FindObjectOfType(typeof(T));
      }

      public static T Instantiate<T>(T original) where T : Object
      {
         // Unlike Unity, which clones the whole GameObject with its components into the scene and
         // runs their Awake, this stub makes only a shallow memberwise copy of the one object and
         // registers nothing with Engine.
         return (T)original.MemberwiseClone();
      }

      public static bool operator ==(Object a, Object b)
      {
         bool aNull = a is null || a.destroyed;
         bool bNull = b is null || b.destroyed;

         if (aNull || bNull)
            return aNull && bNull;

         return ReferenceEquals(a, b);
      }

      public static bool operator !=(Object a, Object b) => !(a == b);

      public static implicit operator bool(Object obj) => obj != null;

      public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

      public override int GetHashCode() => base.GetHashCode();

      /// <summary>
      /// Unlike Unity, which adds the type in brackets after the name, this stub returns the name
      /// alone.
      /// </summary>
      public override string ToString() => name;

      #endregion
   }

   /// <summary>An object in the scene, holding components.</summary>
   public sealed class GameObject : Object
   {
      #region Variables

      internal readonly List<Component> components = new List<Component>();

      #endregion


      #region Properties

      public bool activeSelf { get; private set; } = true;

      public bool activeInHierarchy => activeSelf && !destroyed;

      public Transform transform { get; }

      #endregion


      #region Constructors

      public GameObject(string name = "New Game Object")
      {
         this.name = name;
         Engine.objects.Add(this);
         transform = new Transform { gameObject = this };
         components.Add(transform);
      }

      #endregion


      #region Public methods

      public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

      public Component AddComponent(Type type)
      {
         Engine.runInitializers(type.Assembly);

         foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
         {
            if (GetComponent(rc.requiredComponent) == null)
               AddComponent(rc.requiredComponent);
         }

         Component component = (Component)Activator.CreateInstance(type, true);
         component.gameObject = this;
         component.name = name;
         Serializer.FillDefaults(component);
         components.Add(component);

         if (activeSelf && component is Behaviour behaviour)
            Engine.awake(behaviour);

         return component;
      }

      public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

      public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

      public void SetActive(bool value)
      {
         if (activeSelf == value)
            return;

         activeSelf = value;

         foreach (Behaviour behaviour in components.OfType<Behaviour>().ToList())
         {
            if (value)
            {
               Engine.awake(behaviour);
            }
            else if (behaviour.enabled)
            {
               Engine.stopCoroutines(behaviour);
               Engine.send(behaviour, "OnDisable");
            }
         }
      }

      #endregion
   }

   /// <summary>Base of everything attached to a GameObject.</summary>
   public class Component : Object
   {
      public GameObject gameObject { get; internal set; }

      public Transform transform => gameObject?.transform;

      public T GetComponent<T>() => gameObject.GetComponent<T>();

      public Component GetComponent(Type type) => gameObject.GetComponent(type);
   }

   /// <summary>Position of a GameObject (no geometry in the stand-in).</summary>
   public class Transform : Component
   {
   }

   /// <summary>A component that can be enabled and disabled.</summary>
   public class Behaviour : Component
   {
      #region Variables

      private bool isEnabled = true;
      internal bool awakened;
      internal bool started;

      #endregion


      #region Properties

      public bool enabled
      {
         get => isEnabled;
         set
         {
            if (isEnabled == value)
               return;

            isEnabled = value;

            if (awakened && gameObject.activeSelf && !destroyed)
               Engine.send(this, value ? "OnEnable" : "OnDisable");
         }
      }

      public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

      #endregion
   }

   /// <summary>Base class of all scripts.</summary>
   public class MonoBehaviour : Behaviour
   {
      public void Invoke(string methodName, float time)
      {
         MethodInfo method = Engine.findMethod(GetType(), methodName, Type.EmptyTypes);

         if (method == null)
            Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called.", this);
         else
            Engine.invokes.Add(new Engine.PendingInvoke { Target = this, Method = method, Due = Time.time + time });
      }

      /// <summary>
      /// Unlike Unity, which refuses to start a coroutine on an inactive GameObject and logs an
      /// error, this stub has no such check.
      /// </summary>
      public Coroutine StartCoroutine(IEnumerator routine)
      {
         Coroutine coroutine = new Coroutine(this, routine);
         Engine.coroutines.Add(coroutine);
         Engine.step(coroutine);

         return coroutine;
      }

      public void StopAllCoroutines()
      {
         Engine.stopCoroutines(this);
      }
   }

   /// <summary>A running coroutine.</summary>
   public sealed class Coroutine
   {
      internal readonly MonoBehaviour Owner;
      internal readonly IEnumerator Routine;
      internal object WaitFor;
      internal bool Done;

      internal Coroutine(MonoBehaviour owner, IEnumerator routine)
      {
         Owner = owner;
         Routine = routine;
      }
   }
}
