/*
 * Crossfades two SimplePlayers so that one record hands over to the next. With AutoFade on, Update
 * starts the idle player once the playing one is within fadeTime plus reserveTime of its end.
 * FadeA or FadeB then runs a coroutine that loads the record after the other player's current one,
 * ramps the two volumes in opposite directions, stops the faded-out player and restores its level.
 * Start must run with two distinct players: it captures the full volumes and subscribes
 * onPlaybackEnd, which cancels a fade once both players have stopped.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;

namespace Crosstales.DJ.Tool
{
   /// <summary>Fades between two records from SimplePlayer.</summary>
   [HelpURL("https://docs.example/dj/api/record_fader.html")]
   public class RecordFader : MonoBehaviour
   {
      #region Variables

      [FormerlySerializedAs("PlayerA")]
      [Tooltip("Player A (e.g. left) to fade.")]
      [SerializeField] private SimplePlayer playerA;

      [FormerlySerializedAs("PlayerB")]
      [Tooltip("Player B (e.g. right) to fade.")]
      [SerializeField] private SimplePlayer playerB;

      [FormerlySerializedAs("FadeTime")]
      [Tooltip("Fade time in seconds between the two records (1 = disabled, default: 15).")]
      [Range(1f, 90f)] [SerializeField] private float fadeTime = 15f;

      [FormerlySerializedAs("AutoFade")]
      [Tooltip("Automatically fade to next track (default: true).")]
      [SerializeField] private bool autoFade = true;

      /// <summary>
      /// True while faderA is fading player A in; fadeB does the same for B.
      /// </summary>
      private bool fadeA = false;
      private bool fadeB = false;

      /// <summary>
      /// Full volume of each source, read in Start; fades ramp to and from these levels and restore
      /// them afterwards.
      /// </summary>
      private float volumeA = 1f;
      private float volumeB = 1f;

      /// <summary>
      /// Extra seconds added to fadeTime when deciding whether to start an automatic fade.
      /// </summary>
      private const float reserveTime = 0.3f;

      /// <summary>
      /// Records whether each player had PlayEndless set at Start; Update switches PlayEndless only
      /// for these players.
      /// </summary>
      private bool initialEndlessA;
      private bool initialEndlessB;

      #endregion


      #region Properties

      /// <summary>Player A (e.g. left) to fade.</summary>
      /// <returns>Player A (e.g. left) to fade.</returns>
      public SimplePlayer PlayerA
      {
         get => playerA;
         set
         {
            if (playerA != null)
               playerA.OnPlaybackEnd -= onPlaybackEnd;

            playerA = value;

            if (playerA != null)
               playerA.OnPlaybackEnd += onPlaybackEnd;
         }
      }

      /// <summary>Player B (e.g. right) to fade.</summary>
      /// <returns>Player B (e.g. right) to fade.</returns>
      public SimplePlayer PlayerB
      {
         get => playerB;
         set
         {
            if (playerB != null)
               playerB.OnPlaybackEnd -= onPlaybackEnd;

            playerB = value;

            if (playerB != null)
               playerB.OnPlaybackEnd += onPlaybackEnd;
         }
      }

      /// <summary>Fade time in seconds between the two records (default: 15).</summary>
      /// <returns>Fade time in seconds between the two records (default: 15).</returns>
      public float FadeTime
      {
         get => fadeTime;
         set => fadeTime = Mathf.Clamp(value, 1f, 90f);
      }

      /// <summary>Automatically fade to next track (default: true).</summary>
      /// <returns>Automatically fade to next track (default: true).</returns>
      public bool AutoFade
      {
         get => autoFade;
         set => autoFade = value;
      }

      /// <summary>Indicates if we are fading.</summary>
      public bool isFading => fadeA || fadeB;

      /// <summary>
      /// Fraction of the running fade that is done, from 0 to 1; it is back at 0 when no fade is
      /// running.
      /// </summary>
      public float Progress
      {
         get;
         private set;
      }

      /// <summary>
      /// Seconds since the running fade began its ramp.
      /// </summary>
      public float Elapsed
      {
         get;
         private set;
      }

      #endregion


      #region MonoBehaviour methods

      private void Start()
      {
         if (playerA != null && playerB != null && playerA != playerB)
         {
            // Removed first, so a player already given through the properties is subscribed once.
            playerA.OnPlaybackEnd -= onPlaybackEnd;
            playerB.OnPlaybackEnd -= onPlaybackEnd;
            playerA.OnPlaybackEnd += onPlaybackEnd;
            playerB.OnPlaybackEnd += onPlaybackEnd;

            this.volumeA = playerA.Source.volume;
            this.volumeB = playerB.Source.volume;

            // The check is for the exact type, so a player of a derived type keeps its flag false
            // and Update never switches it.
            if (playerA.GetType() == typeof(SimplePlayer))
               this.initialEndlessA = playerA.PlayEndless;

            if (playerB.GetType() == typeof(SimplePlayer))
               this.initialEndlessB = playerB.PlayEndless;
         }
         else if (!Crosstales.Common.Util.BaseHelper.isEditorMode)
            Debug.LogError("'PlayerA' or 'PlayerB' are null or equals!", this);
      }

      /// <summary>
      /// Looks for the point to start an automatic fade, then keeps endless playback on only while
      /// fading is off.
      /// </summary>
      private void Update()
      {
         // A FadeTime below 2 turns automatic fading off, which covers the 1 = disabled setting.
         if (autoFade && fadeTime >= 2f && playerA != playerB)
         {
            // With the default 15 s fade, B starts when A has at most 15.3 s left. A player stopped
            // by a fade reports its audio until its coroutine ends, so isPlayback is checked too.
            if (playerA.isAudioPlaying && playerA.isPlayback && !fadeB && playerA.Duration - playerA.Elapsed <= fadeTime + reserveTime)
            {
               FadeB();
            }

            if (playerB.isAudioPlaying && playerB.isPlayback && !fadeA && playerB.Duration - playerB.Elapsed <= fadeTime + reserveTime)
            {
               FadeA();
            }
         }

         //special zero fade time
         if (initialEndlessA)
            playerA.PlayEndless = fadeTime < 2f;

         // With fading off, a player that started endless repeats its record instead of handing
         // over; with fading on, the record ends so the other player can take over.
         if (initialEndlessB)
            playerB.PlayEndless = fadeTime < 2f;
      }

      private void OnValidate()
      {
         if (fadeTime < 1f)
            fadeTime = 1f;
         if (fadeTime > 90f)
            fadeTime = 90;
      }

      private void OnDestroy()
      {
         if (playerA != null)
            playerA.OnPlaybackEnd -= onPlaybackEnd;

         if (playerB != null)
            playerB.OnPlaybackEnd -= onPlaybackEnd;
      }

      #endregion


      #region Public methods

      /// <summary>Fades player A.</summary>
      public void FadeA()
      {
         fadeA = true;

         // Only one fade runs at a time; starting one cancels any fade in progress and clears its
         // flag.
         fadeB = false;
         // Cancels any fade in progress; the new coroutine sets the fading-in volume to 0 and
         // drives the other volume from its stored level.
         StopAllCoroutines();
         StartCoroutine(faderA());
      }

      /// <summary>Fades player B.</summary>
      public void FadeB()
      {
         fadeB = true;

         fadeA = false;
         StopAllCoroutines();
         StartCoroutine(faderB());
      }

      #endregion


      #region Private methods

      private IEnumerator faderA()
      {
         playerA.Source.volume = 0f;

         // Loads the record after the one player B holds; for example, B at index 3 gives A index
         // 4. With PlayRandom, the random-order index is used instead.
         playerA.Record = playerA.RecordFromIndex(playerA.PlayRandom, (playerA.PlayRandom ? playerB.CurrentRandomRecordIndex : playerB.CurrentRecordIndex) + 1);
         playerA.Play();

         // The volume stays at 0 for one frame after Play before the ramp starts.
         yield return null;

         this.Progress = 0f;
         this.Elapsed = 0f;

         while (Progress < 1f)
         {
            Elapsed += Time.deltaTime;
            // The ramp lasts fadeTime minus 1 seconds, so the default of 15 takes 14 s; on the
            // last frame Progress may pass 1, which Lerp clamps.
            Progress += Time.deltaTime / (fadeTime - 1f);

            playerA.Source.volume = Mathf.Lerp(0f, volumeA, Progress);
            playerB.Source.volume = Mathf.Lerp(volumeB, 0f, Progress);

            yield return null;
         }

         // The faded-out player is stopped and set back to its stored level, so a later manual
         // play starts at full volume.
         playerB.Stop();
         playerB.Source.volume = volumeB;

         this.Progress = 0f;
         this.Elapsed = 0f;
         fadeA = false;
      }

      private IEnumerator faderB()
      {
         playerB.Source.volume = 0f;

         // Mirrors faderA with the roles of A and B swapped.
         playerB.Record = playerB.RecordFromIndex(playerB.PlayRandom, (playerB.PlayRandom ? playerA.CurrentRandomRecordIndex : playerA.CurrentRecordIndex) + 1);
         playerB.Play();

         yield return null;

         this.Progress = 0f;
         this.Elapsed = 0f;

         while (Progress < 1f)
         {
            Elapsed += Time.deltaTime;
            Progress += Time.deltaTime / (fadeTime - 1f);

            playerA.Source.volume = Mathf.Lerp(volumeA, 0f, Progress);
            playerB.Source.volume = Mathf.Lerp(0f, volumeB, Progress);

            yield return null;
         }

         playerA.Stop();
         playerA.Source.volume = volumeA;

         this.Progress = 0f;
         this.Elapsed = 0f;
         fadeB = false;
      }

      private void onPlaybackEnd(Model.Record record)
      {
         // Acts only when neither player is playing; a fade then has nothing to hand over, so it
         // is cancelled and both volumes are restored.
         if (!playerA.isAudioPlaying && !playerB.isAudioPlaying)
         {
            if (fadeA || fadeB)
            {
               StopAllCoroutines();
               fadeA = false;
               fadeB = false;

               playerA.Source.volume = volumeA;
               playerB.Source.volume = volumeB;
            }
         }
      }

      #endregion
   }
}
