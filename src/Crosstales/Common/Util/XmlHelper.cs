using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Crosstales.Common.Util
{
   /// <summary>Helper for XML files.</summary>
   public static class XmlHelper
   {
      #region Public methods

      /// <summary>Serializes an object to an XML file.</summary>
      /// <param name="obj">Object to serialize.</param>
      /// <param name="filename">File name of the XML.</param>
      public static void SerializeToFile<T>(T obj, string filename)
      {
         try
         {
            using (StreamWriter writer = new StreamWriter(filename))
            {
               new XmlSerializer(typeof(T)).Serialize(writer, obj);
            }
         }
         catch (Exception ex)
         {
            Debug.LogError("Could not serialize the object to a file: " + filename + Environment.NewLine + ex);
         }
      }

      /// <summary>Deserializes an XML file to an object.</summary>
      /// <param name="filename">File name of the XML.</param>
      /// <param name="skipBOM">Skip a byte order mark at the start of the text (default: false, optional).</param>
      /// <returns>Deserialized object, or the default of T for a missing or unreadable file.</returns>
      public static T DeserializeFromFile<T>(string filename, bool skipBOM = false)
      {
         try
         {
            string text = File.ReadAllText(filename);

            if (skipBOM)
               text = text.TrimStart('\uFEFF');

            using (StringReader reader = new StringReader(text))
            {
               return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
         }
         catch (Exception ex)
         {
            Debug.LogWarning("Could not deserialize the object from a file: " + filename + Environment.NewLine + ex);
         }

         return default;
      }

      #endregion
   }
}
