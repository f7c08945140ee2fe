// Stand-in for the game engine (not the engine itself): attributes of the scripts.
using System;

namespace UnityEngine
{
   public enum RuntimeInitializeLoadType
   {
      AfterSceneLoad,
      BeforeSceneLoad
   }

   [AttributeUsage(AttributeTargets.Method)]
   public class RuntimeInitializeOnLoadMethodAttribute : Attribute
   {
      /// <summary>
      /// The load type is not kept, so it cannot choose when the method runs, whereas Unity uses it
      /// to run the method before or after the scene loads.
      /// </summary>
      public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) { }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
   public class RequireComponent : Attribute
   {
      public readonly Type requiredComponent;

      public RequireComponent(Type requiredComponent) => this.requiredComponent = requiredComponent;
   }

   public class TooltipAttribute : Attribute
   {
      public TooltipAttribute(string tooltip) { }
   }

   public class HeaderAttribute : Attribute
   {
      public HeaderAttribute(string header) { }
   }

   public class RangeAttribute : Attribute
   {
      public RangeAttribute(float min, float max) { }
   }

   public class HelpURLAttribute : Attribute
   {
      public HelpURLAttribute(string url) { }
   }

   public class SerializeField : Attribute { }

   public class HideInInspector : Attribute { }

   public class ExecuteInEditMode : Attribute { }

   public class DisallowMultipleComponent : Attribute { }
}

namespace UnityEngine.Serialization
{
   public class FormerlySerializedAsAttribute : Attribute
   {
      public FormerlySerializedAsAttribute(string oldName) { }
   }
}
