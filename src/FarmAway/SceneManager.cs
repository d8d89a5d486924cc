/*
 * Loads scenes by name and passes one object to the next scene through a static field, which the
 * loaded scene reads with Arguments and a fallback. The async variant holds the new scene until
 * the caller sets allowSceneActivation on the returned operation.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

namespace FarmAway
{
  public static class SceneManager
  {
    /// <summary>
    /// Each load overwrites this, so a load without arguments leaves null rather than the previous
    /// object.
    /// </summary>
    public static object arguments = null;
    public static void LoadLevel(string level, object args = null)
    {
      arguments = args;
      Application.LoadLevel(level);
    }

    public static IObservable<AsyncOperation> LoadLevelAsync (string level, object args = null)
    {
      arguments = args;
      AsyncOperation status = Application.LoadLevelAsync(level);
      status.allowSceneActivation = false;
      return loadScene(status).ToObservable(true).Take(1).Select(_ => status);
    }

    private static IEnumerator loadScene (AsyncOperation status)
    {
      yield return status;

      Debug.Log("Loading complete");
    }

    public static T Arguments<T>(Func<T> defaultArguments)
    {
      try
      {
        return arguments != null
          ? (T)arguments
          : defaultArguments();
      }
      catch (Exception)
      {
        return defaultArguments();
      }
    }
  }
}
