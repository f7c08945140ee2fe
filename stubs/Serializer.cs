// Stand-in for the game engine (not the engine itself): the defaults that the engine's serializer leaves
// in the serialized fields of a new component.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
   internal static class Serializer
   {
      private const int MAX_DEPTH = 10;

      /// <summary>Fills each serialized field that is null: a new [Serializable] instance, an empty array or list, "" for a string.</summary>
      internal static void FillDefaults(object target, int depth = 0)
      {
         for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
         {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
               if (!isSerialized(field) || field.GetValue(target) != null)
                  continue;

               object value = create(field.FieldType, depth);

               if (value != null)
                  field.SetValue(target, value);
            }
         }
      }

      private static bool isSerialized(FieldInfo field)
      {
         return !field.IsInitOnly && !field.IsLiteral && (field.Attributes & FieldAttributes.NotSerialized) == 0 && (field.IsPublic || field.IsDefined(typeof(SerializeField)));
      }

      private static object create(Type type, int depth)
      {
         if (type == typeof(string))
            return string.Empty;

         if (type.IsArray)
            return Array.CreateInstance(type.GetElementType(), 0);

         if (typeof(Object).IsAssignableFrom(type) || depth >= MAX_DEPTH || type.IsAbstract || type.IsInterface)
            return null;

         if (typeof(IList).IsAssignableFrom(type) || (type.IsClass && (type.Attributes & TypeAttributes.Serializable) != 0))
         {
            object instance = Activator.CreateInstance(type, true);

            if (!(instance is IList))
               FillDefaults(instance, depth + 1);

            return instance;
         }

         return null;
      }
   }
}
