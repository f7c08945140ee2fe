using System;
using System.IO;

namespace Crosstales.Common.Util
{
   /// <summary>Stream in memory that a writer appends to while a reader reads from its own position. The oldest bytes make room once the cache is full.</summary>
   public class MemoryCacheStream : Stream
   {
      #region Variables

      private readonly object sync = new object();
      private readonly int maxCacheSize;
      private byte[] cache;

      /// <summary>Position of the first cached byte in the stream.</summary>
      private long start;

      private long length;
      private long position;

      #endregion


      #region Constructors

      /// <summary>Constructor.</summary>
      /// <param name="cacheSize">Initial size of the cache in bytes.</param>
      /// <param name="maxCacheSize">Maximal size of the cache in bytes.</param>
      public MemoryCacheStream(int cacheSize, int maxCacheSize)
      {
         cache = new byte[Math.Max(cacheSize, 1)];
         this.maxCacheSize = Math.Max(maxCacheSize, cache.Length);
      }

      #endregion


      #region Properties

      public override bool CanRead => true;

      public override bool CanSeek => true;

      public override bool CanWrite => true;

      /// <summary>All bytes written so far.</summary>
      public override long Length
      {
         get
         {
            lock (sync)
               return length;
         }
      }

      /// <summary>Position of the reader.</summary>
      public override long Position
      {
         get
         {
            lock (sync)
               return position;
         }
         set
         {
            lock (sync)
               position = Math.Max(0, Math.Min(value, length));
         }
      }

      #endregion


      #region Public methods

      public override int Read(byte[] buffer, int offset, int count)
      {
         lock (sync)
         {
            // Bytes that made room for newer ones are gone, so the reader moves on to the oldest cached byte.
            position = Math.Max(position, start);

            int read = (int)Math.Min(count, length - position);

            if (read <= 0)
               return 0;

            Array.Copy(cache, position - start, buffer, offset, read);
            position += read;

            return read;
         }
      }

      /// <summary>Appends the bytes to the end of the stream, whatever the reader's position.</summary>
      public override void Write(byte[] buffer, int offset, int count)
      {
         lock (sync)
         {
            if (count > maxCacheSize)
            {
               offset += count - maxCacheSize;
               start += count - maxCacheSize;
               length += count - maxCacheSize;
               count = maxCacheSize;
            }

            int used = (int)(length - start);

            if (used + count > cache.Length)
            {
               if (cache.Length < maxCacheSize)
                  Array.Resize(ref cache, (int)Math.Min(Math.Max((long)cache.Length * 2, used + count), maxCacheSize));

               int drop = Math.Max(0, used + count - cache.Length);

               if (drop > 0)
               {
                  Array.Copy(cache, drop, cache, 0, used - drop);
                  start += drop;
                  used -= drop;
               }
            }

            Array.Copy(buffer, offset, cache, used, count);
            length += count;
         }
      }

      public override long Seek(long offset, SeekOrigin origin)
      {
         Position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? Position + offset : Length + offset;

         return Position;
      }

      public override void Flush()
      {
      }

      public override void SetLength(long value)
      {
         throw new NotSupportedException();
      }

      #endregion
   }
}
