/*
 * Checks three scene tools built on the shared base. Adding a BackgroundController sets
 * GlobalCache's prefab path. The ping screen writes either the resolved host or a validation
 * message into its Text. BackgroundController deactivates its objects while focus is lost and
 * reactivates them when focus returns.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.Common.Util;
using Crosstales.OnlineCheck.Demo;
using Xunit;

namespace Crosstales.DJ.Tests
{
   public class SceneToolTests : SceneTest
   {
      [Fact]
      public void SetupProjectSetsPrefabPathBeforeFirstObject()
      {
         // The path is cleared and the engine reset first, so only the newly added controller can
         // have set it.
         Singleton<GlobalCache>.PrefabPath = null;
         Engine.Reset();

         Add<BackgroundController>();

         Assert.Equal("Prefabs/GlobalCache", Singleton<GlobalCache>.PrefabPath);
      }

      [Theory]
      [InlineData("localhost", "localhost (127.0.0.1)")]
      [InlineData("", "<color=red>Please enter a valid hostname like <i>google.com</i></color>")]
      public void PingScreenShowsResult(string host, string expected)
      {
         GameObject go = new GameObject("Ping");
         InputField field = go.AddComponent<InputField>();
         Text result = go.AddComponent<Text>();
         GUIPing gui = go.AddComponent<GUIPing>();
         gui.Hostname = field;
         gui.Result = result;
         // Runs one frame after Hostname and Result are assigned, before the ping is started.
         Engine.Frame();

         field.text = host;
         gui.Ping();
         // Waits until the placeholder text is replaced by a result or a message.
         Wait(() => result.text != "<i>Please wait...</i>");

         Assert.StartsWith(expected, result.text);
      }

      [Fact]
      public void BackgroundControllerDeactivatesObjectsOutOfFocus()
      {
         GameObject a = new GameObject("A");
         GameObject b = new GameObject("B");
         Add<BackgroundController>().Objects = new[] { a, b };

         Engine.Focus(false);
         Assert.False(a.activeSelf || b.activeSelf);

         Engine.Focus(true);
         Assert.True(a.activeSelf && b.activeSelf);
      }
   }
}
