using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Crosstales.DJ.Tool
{
   /// <summary>BPM analyzer for records.</summary>
   [HelpURL("https://docs.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_tool_1_1_b_p_m_analyzer.html")]
   public class BPMAnalyzer : MonoBehaviour
   {
      /// <summary>
      /// Holds one score per candidate BPM. The highest Match wins.
      /// </summary>
      public struct BpmMatchData
      {
         public int BPM;
         public float Match;
      }

      /// <summary>Last analyzed BPM-value (read-only).</summary>
      public int LastBPM { get; private set; }


      #region Variables

      /// <summary>Split for the samples. A higher value increases the accuracy but needs more time (default: 100, optional)</summary>
      [Header("Accuracy")]
      [Tooltip("Split for the samples. A higher value increases the accuracy but needs more time (default: 100, optional)")]
      [Range(20, 2000)]
      public int SampleSplit = 100;

      /// <summary>AudioSource with the relevant clip.</summary>
      [Tooltip("AudioSource with the relevant clip.")]
      public AudioSource Source;

      /// <summary>Automatically analyse the currently played record (default: false).</summary>
      [Header("Automatic Analysis")]
      [Tooltip("Automatically analyse the currently played record (default: false).")]
      public bool AutoAnalyze;

      /// <summary>Player for the record (only needed if 'Auto Analyze' is true, optional).</summary>
      [Tooltip("Player for the record (only needed if 'Auto Analyze' is true, optional).")]
      public BasePlayer Player;

      /// <summary>
      /// The candidate range is inclusive, which gives 500 - 50 + 1 = 451 entries in bpmMatchDatas.
      /// </summary>
      private const int MIN_BPM = 50;
      private const int MAX_BPM = 500;

      /// <summary>
      /// This array is static, so every analyzer and every static call shares it. Each run
      /// overwrites the scores of the previous one.
      /// </summary>
      private static BpmMatchData[] bpmMatchDatas = new BpmMatchData[(MAX_BPM - MIN_BPM) + 1];

      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Falls back to components on the same GameObject. It subscribes to playback only when
      /// AutoAnalyze is set.
      /// </summary>
      private void Awake()
      {
         if (Source == null)
         {
            Source = GetComponent<AudioSource>();
         }

         if (Player == null)
         {
            Player = GetComponent<Turntable>();
         }

         if (AutoAnalyze)
         {
            if (Player != null)
            {
               Player.OnAudioStart += onAudioStart;
            }
            else
            {
               Debug.LogWarning("'Player' is null - can't automatically analyze the bpm!", this);
            }
         }
      }

      /// <summary>
      /// Unsubscribing a handler that was never added does nothing, so this runs even when
      /// AutoAnalyze is off.
      /// </summary>
      private void OnDestroy()
      {
         if (Player != null)
         {
            Player.OnAudioStart -= onAudioStart;
         }
      }

      #endregion


      #region Public methods

      /// <summary>Analyze the BPM of the current AudioClip of the AudioSource.</summary>
      /// <returns>BPM of the current AudioClip of the AudioSource (0 if noting was found).</returns>
      public int AnalyzeBPM()
      {
         // This reads the whole clip into memory before analysis. A missing or streamed clip
         // gives -1.
         LastBPM = AnalyzeBPM(Source.clip, SampleSplit);
         return LastBPM;
      }

      #endregion


      #region Static methods

      /// <summary>Executes the BPM analysis and returns the result (only 44100 Hz are supported at the moment). This method is very slow - don't call it during runtime.</summary>
      /// <param name="data">Audio data of the clip.</param>
      /// <param name="frequency">Frequency of the clip (default: 44100 Hz).</param>
      /// <param name="channels">Channels of the clip (default: 2).</param>
      /// <param name="sampleSplit">Split for the samples. A higher value increases the accuracy but needs more time (default: 100, optional)</param>
      /// <returns>BPM of the given clip.</returns>
      public static int AnalyzeBPM(float[] data, int frequency = 44100, int channels = 2, int sampleSplit = 100)
      {
         // Clears the scores from the previous run because the array is shared.
         for (int ii = 0; ii < bpmMatchDatas.Length; ii++)
         {
            bpmMatchDatas[ii].Match = 0f;
         }

         // Both ratios equal 1, so this reduces to the integer division frequency / sampleSplit,
         // taken for each channel of the interleaved data. For example, 44100 / 100 gives 441
         // samples per frame, 882 values in stereo. A sampleSplit of 0 throws
         // DivideByZeroException.
         int computedFrameSize = Mathf.FloorToInt((float)frequency / frequency * ((float)channels / channels) * (frequency / sampleSplit)) * channels;

         float[] volumeArr = createVolumeArray(data, frequency, channels, computedFrameSize);
         // A second holds frequency × channels interleaved values.
         int bpm = searchBpm(volumeArr, frequency * channels, computedFrameSize);

         Debug.Log("Matched BPM : " + bpm);

         return bpm;
      }

      /// <summary>Executes the BPM analysis and returns the result (only 44100 Hz are supported at the moment). This method is very slow - don't call it during runtime.</summary>
      /// <param name="clip">AudioClip to analyze.</param>
      /// <param name="sampleSplit">Split for the samples. A higher value increases the accuracy but needs more time (default: 100, optional)</param>
      /// <returns>BPM of the given clip (-1 if an invalid clip was given).</returns>
      public static int AnalyzeBPM(AudioClip clip, int sampleSplit = 100)
      {
         if (clip == null)
         {
            Debug.LogWarning("Clip is null!");
            return -1;
         }

         // Streamed clips are rejected before GetData is called on them.
         if (clip.loadType == AudioClipLoadType.Streaming)
         {
            Debug.LogWarning("Streamed clips are not supported - please disable 'Force Internal MP3/OGG Codec' on the Turntable.");
            return -1;
         }

         return AnalyzeBPM(getData(clip), clip.frequency, clip.channels, sampleSplit);
      }

      #endregion


      #region Private methods

      private static float[] getData(AudioClip clip)
      {
         // GetData fills interleaved channel data, so the buffer holds samples × channels floats.
         float[] data = new float[clip.samples * clip.channels];

         clip.GetData(data, 0);

         return data;
      }

      private static float[] createVolumeArray(float[] allSamples, int frequency, int channels, int splitFrameSize)
      {
         // There is one RMS value per frame, and a partial last frame still gets one. For example,
         // 1000 samples with a frame of 441 give 3 entries.
         float[] rmsVolumeArray = new float[Mathf.CeilToInt(allSamples.Length / (float)splitFrameSize)];

         int volumeArrPos = 0;
         for (int i = 0; i < allSamples.Length; i += splitFrameSize)
         {
            float summarySq = 0f;

            for (int ii = i;ii < i + splitFrameSize; ii++)
            {
               if (allSamples.Length <= ii)
               {
                  break;
               }

               float absoluteValue = Mathf.Abs(allSamples[ii]);

               // Samples with a magnitude above 1 are left out of the sum.
               if (absoluteValue <= 1.0f)
               {
                  summarySq += absoluteValue * absoluteValue;
               }
            }

            // This always divides by the full frame size, so a short final frame yields a lower
            // RMS.
            rmsVolumeArray[volumeArrPos] = Mathf.Sqrt(summarySq / splitFrameSize);
            volumeArrPos++;
         }

         // volume normalisation
         float volumeMax = rmsVolumeArray.Max();
         // After this loop the loudest frame is 1. Empty data makes Max() throw
         // InvalidOperationException. All-silent data divides by 0 and yields NaN.
         for (int i = 0; i < rmsVolumeArray.Length; i++)
         {
            rmsVolumeArray[i] /= volumeMax;
         }

         return rmsVolumeArray;
      }

      private static int searchBpm(float[] volumeArr, int frequency, int splitFrameSize)
      {
         List<float> diffCollection = new List<float>();

         for (int i = 1; i < volumeArr.Length; i++)
         {
            // Only rises in volume are kept as onset strength. Drops become 0.
            diffCollection.Add(Mathf.Max(volumeArr[i] - volumeArr[i - 1], 0f));
         }

         int index = 0;
         // This is the number of frames per second. For example, 44100 / 441 = 100.
         float framesPerSecond = (float)frequency / splitFrameSize;
         for (int bpm = MIN_BPM; bpm <= MAX_BPM; bpm++)
         {
            float match = 0f;

            float imag = 0f;

            float bps = bpm / 60f;

            if (diffCollection.Count > 0)
            {
               for (int ii = 0; ii < diffCollection.Count; ii++)
               {
                  // Correlates the onset curve with a sinusoid at the candidate beat rate, like
                  // one DFT bin. At 120 BPM (2 beats/s) and 100 frames/s, one period spans 50
                  // frames.
                  match += diffCollection[ii] * Mathf.Cos(ii * 2f * Mathf.PI * bps / framesPerSecond);
                  imag += diffCollection[ii] * Mathf.Sin(ii * 2f * Mathf.PI * bps / framesPerSecond);
               }

               // Dividing by the count keeps scores comparable across clips of different length.
               match *= 1f / diffCollection.Count;
               imag *= 1f / diffCollection.Count;
            }

            float mag = Mathf.Sqrt(match * match + imag * imag);

            bpmMatchDatas[index].BPM = bpm;
            bpmMatchDatas[index].Match = mag;

            index++;
         }

         // FindIndex returns the first maximum, so ties resolve to the lowest BPM.
         int resultIndex = System.Array.FindIndex(bpmMatchDatas, x => x.Match == bpmMatchDatas.Max(y => y.Match));

         return bpmMatchDatas[resultIndex].BPM;
      }

      /// <summary>
      /// With a forced internal codec the clip is streamed and can't be analyzed. LastBPM is reset
      /// to 0 and the analysis is skipped.
      /// </summary>
      private void onAudioStart(Model.Record record)
      {
         switch (Player.Record.Format)
         {
            case Model.Enum.AudioFormat.MP3:
               if (Player.ForceInternalMP3Codec)
               {
                  Debug.LogWarning("Streamed clips are not supported - please disable 'Force Internal MP3 Codec' on the Turntable.");
                  LastBPM = 0;
                  return;
               }

               break;
            case Model.Enum.AudioFormat.OGG:
               if (Player.ForceInternalOGGCodec)
               {
                  Debug.LogWarning("Streamed clips are not supported - please disable 'Force Internal OGG Codec' on the Turntable.");
                  LastBPM = 0;
                  return;
               }

               break;
         }

         AnalyzeBPM();
      }

      #endregion
   }
}
