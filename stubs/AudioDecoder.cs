// Stand-in for the game engine (not the engine itself): decodes audio files into clips, as the engine
// does for downloaded audio. WAV and AIFF (16-bit PCM) are read directly, MPEG and OGGVORBIS through the
// NLayer and NVorbis packages; the tracker formats (XM, IT, MOD, S3M) are not decoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
   internal static class AudioDecoder
   {
      internal static AudioClip Decode(byte[] bytes, AudioType type)
      {
         switch (type)
         {
            case AudioType.WAV:
               return readChunks(bytes, false);
            case AudioType.AIFF:
               return readChunks(bytes, true);
            case AudioType.MPEG:
               using (NLayer.MpegFile mpeg = new NLayer.MpegFile(new MemoryStream(bytes)))
                  return toClip(mpeg.ReadSamples, mpeg.Channels, mpeg.SampleRate);
            case AudioType.OGGVORBIS:
               using (NVorbis.VorbisReader vorbis = new NVorbis.VorbisReader(new MemoryStream(bytes), true))
                  return toClip(vorbis.ReadSamples, vorbis.Channels, vorbis.SampleRate);
            default:
               return null;
         }
      }

      private static AudioClip toClip(Func<float[], int, int, int> read, int channels, int rate)
      {
         List<float> samples = new List<float>();
         float[] buffer = new float[4096 * channels];
         int count;

         while ((count = read(buffer, 0, buffer.Length)) > 0)
            samples.AddRange(new ArraySegment<float>(buffer, 0, count));

         AudioClip clip = AudioClip.Create(string.Empty, samples.Count / channels, channels, rate, false);
         clip.SetData(samples.ToArray(), 0);

         return clip;
      }

      /// <summary>Reads a RIFF/WAVE file (little-endian) or a FORM/AIFF file (big-endian) with 16-bit samples.</summary>
      private static AudioClip readChunks(byte[] bytes, bool bigEndian)
      {
         int channels = 0, rate = 0, bits = 0, dataStart = -1, dataLength = 0;

         for (int pos = 12; pos + 8 <= bytes.Length;)
         {
            string id = Encoding.ASCII.GetString(bytes, pos, 4);
            int size = readInt(bytes, pos + 4, 4, bigEndian);
            int body = pos + 8;

            if (id == "fmt ")
            {
               channels = readInt(bytes, body + 2, 2, false);
               rate = readInt(bytes, body + 4, 4, false);
               bits = readInt(bytes, body + 14, 2, false);
            }
            else if (id == "COMM")
            {
               channels = readInt(bytes, body, 2, true);
               bits = readInt(bytes, body + 6, 2, true);
               rate = (int)readExtended(bytes, body + 8);
            }
            else if (id == "data")
            {
               dataStart = body;
               dataLength = size;
            }
            else if (id == "SSND")
            {
               dataStart = body + 8 + readInt(bytes, body, 4, true);
               dataLength = size - 8;
            }

            pos = body + size + (size & 1);
         }

         if (bits != 16 || channels <= 0 || dataStart < 0)
            return null;

         int count = Math.Min(dataLength, bytes.Length - dataStart) / 2;
         float[] samples = new float[count];

         for (int ii = 0; ii < count; ii++)
            samples[ii] = (short)readInt(bytes, dataStart + ii * 2, 2, bigEndian) / 32768f;

         AudioClip clip = AudioClip.Create(string.Empty, count / channels, channels, rate, false);
         clip.SetData(samples, 0);

         return clip;
      }

      private static int readInt(byte[] bytes, int pos, int size, bool bigEndian)
      {
         int result = 0;

         for (int ii = 0; ii < size; ii++)
            result |= bytes[pos + ii] << (8 * (bigEndian ? size - 1 - ii : ii));

         return result;
      }

      /// <summary>Reads an 80-bit IEEE extended number (the AIFF sample rate).</summary>
      private static double readExtended(byte[] bytes, int pos)
      {
         int exponent = ((bytes[pos] & 0x7F) << 8) | bytes[pos + 1];
         ulong mantissa = 0;

         for (int ii = 0; ii < 8; ii++)
            mantissa = (mantissa << 8) | bytes[pos + 2 + ii];

         return mantissa * Math.Pow(2, exponent - 16383 - 63);
      }
   }
}
