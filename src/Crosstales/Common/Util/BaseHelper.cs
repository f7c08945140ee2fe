using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Crosstales.Common.Util
{
   /// <summary>Base for various helper functions.</summary>
   public abstract class BaseHelper
   {
      #region Variables

      /// <summary>Is the application playing (set in Awake from Application.isPlaying)?</summary>
      public static bool ApplicationIsPlaying = false;

      private static readonly string[] lineEndings = { "\r\n", "\n", "\r" };

      #endregion


      #region Properties

      /// <summary>Checks if we are inside the Editor and not playing.</summary>
      public static bool isEditorMode => Application.isEditor && !ApplicationIsPlaying;

      /// <summary>Checks if the current platform is Windows.</summary>
      public static bool isWindowsPlatform => Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;

      /// <summary>Checks if we are inside the macOS Editor.</summary>
      public static bool isMacOSEditor => Application.platform == RuntimePlatform.OSXEditor;

      /// <summary>Checks if we are inside the Linux Editor.</summary>
      public static bool isLinuxEditor => Application.platform == RuntimePlatform.LinuxEditor;

      /// <summary>Checks if the current platform is mobile (Android or iOS).</summary>
      public static bool isMobilePlatform => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

      /// <summary>Checks if the current platform is WebGL.</summary>
      public static bool isWebGLPlatform => Application.platform == RuntimePlatform.WebGLPlayer;

      /// <summary>Checks if the current platform is a web platform.</summary>
      public static bool isWebPlatform => isWebGLPlatform;

      /// <summary>Checks if the current platform is WSA-based.</summary>
      public static bool isWSABasedPlatform => Application.platform == RuntimePlatform.WSAPlayerX86 || Application.platform == RuntimePlatform.WSAPlayerX64 || Application.platform == RuntimePlatform.WSAPlayerARM;

      #endregion


      #region Public methods

      /// <summary>Splits a text into its non-empty lines.</summary>
      /// <param name="text">Text to split.</param>
      /// <param name="ignoreCommentedLines">Drop the lines starting with '#' (default: false, optional).</param>
      /// <returns>The lines of the text.</returns>
      public static List<string> SplitStringToLines(string text, bool ignoreCommentedLines = false)
      {
         if (string.IsNullOrEmpty(text))
            return new List<string>();

         return text.Split(lineEndings, StringSplitOptions.None)
            .Where(line => line.Trim().Length > 0 && !(ignoreCommentedLines && line.StartsWith("#")))
            .ToList();
      }

      /// <summary>Formats seconds as "HH:MM:SS".</summary>
      /// <param name="seconds">Time in seconds.</param>
      /// <returns>Formatted time.</returns>
      public static string FormatSecondsToHourMinSec(double seconds)
      {
         TimeSpan time = TimeSpan.FromSeconds(seconds);

         return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
      }

      #endregion
   }
}
