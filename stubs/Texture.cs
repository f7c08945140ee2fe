// Stand-in for the game engine (not the engine itself): textures and sprites, read from PNG or JPEG data.
namespace UnityEngine
{
   public struct Vector2
   {
      public float x;
      public float y;

      public Vector2(float x, float y)
      {
         this.x = x;
         this.y = y;
      }
   }

   public struct Rect
   {
      public float x;
      public float y;
      public float width;
      public float height;

      public Rect(float x, float y, float width, float height)
      {
         this.x = x;
         this.y = y;
         this.width = width;
         this.height = height;
      }
   }

   public class Texture : Object
   {
      public int width { get; protected set; }

      public int height { get; protected set; }
   }

   public class Texture2D : Texture
   {
      public Texture2D(int width, int height)
      {
         this.width = width;
         this.height = height;
      }

      /// <summary>Loads PNG or JPEG data; the size is read from the image header.</summary>
      /// <returns>True if the data is a PNG or JPEG image.</returns>
      public bool LoadImage(byte[] data)
      {
         if (data == null || data.Length < 24)
            return false;

         if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
         {
            width = bigEndian(data, 16, 4);
            height = bigEndian(data, 20, 4);
            return true;
         }

         if (data[0] == 0xFF && data[1] == 0xD8)
         {
            // Walks the JPEG segments up to the frame header (SOF0 to SOF15, without DHT, JPG and DAC).
            for (int pos = 2; pos + 9 < data.Length && data[pos] == 0xFF; pos += 2 + bigEndian(data, pos + 2, 2))
            {
               int marker = data[pos + 1];

               if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
               {
                  height = bigEndian(data, pos + 5, 2);
                  width = bigEndian(data, pos + 7, 2);
                  return true;
               }
            }
         }

         return false;
      }

      private static int bigEndian(byte[] data, int pos, int size)
      {
         int result = 0;

         for (int ii = 0; ii < size; ii++)
            result = (result << 8) | data[pos + ii];

         return result;
      }
   }

   public class Sprite : Object
   {
      public Texture2D texture { get; private set; }

      public Rect rect { get; private set; }

      public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
   }
}
