/*
 * Loads and unloads scenes additively on top of whatever is already open. Most paths first check
 * that a scene name is already loaded before doing anything. ChangeSceneAsync optionally starts a
 * fade. It then waits the configured fade time, unloads the old scene, and loads the new one with
 * activation held back until loading reaches 0.9. The optional callback runs after activation is
 * allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoNor
{
    public class SceneLoader : SingletonBaseBehaviour<SceneLoader>
    {
        public void Load(string sceneName) 
        {
            // GetSceneByName only finds loaded scenes, so a matching name means the scene is
            // already open.
            var scene = SceneManager.GetSceneByName(sceneName);

            // The specified scene is already loaded.
            if (scene.name == sceneName) { return; }

            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            scene = SceneManager.GetSceneByName(sceneName);
        }


        public void LoadAsync(string sceneName, bool transition = true)
        {
            changeSceneAsync(sceneName, null, transition);
        }

        public void ChangeSceneAsync(string loadSceneName, string unloadSceneName, bool transition = true, Action action = null)
        {
            changeSceneAsync(loadSceneName, unloadSceneName, transition, action);
        }

        private void changeSceneAsync(string loadSceneName, string unloadSceneName, bool transition, Action action = null)
        {
            if (transition)
            {
				Main.Instance.Transition.FadeIn(SystemConfig.Instance.FadeTime);
			}

            StartCoroutine(loadSceneAsync(loadSceneName, unloadSceneName,  action));
        }

        /// <summary>
        /// Order matters: the wait lets the fade finish before the screen changes, and the old
        /// scene is fully unloaded before the new one starts loading.
        /// </summary>
        private IEnumerator loadSceneAsync(string sceneName, string unloadSceneName, Action action)
        {
            var scene = SceneManager.GetSceneByName(sceneName);

            // The specified scene is already loaded.
            if (scene.name == sceneName) { yield break; }

            // Wait fade out.
            yield return new WaitForSeconds(SystemConfig.Instance.FadeTime);

            if(unloadSceneName != null)
            {
                // Yielding the nested coroutine runs the whole unload to completion before
                // continuing.
                yield return unloadSceneAsync(unloadSceneName, null);
        }

            var async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            // With activation disallowed, the load stops at 0.9 progress, which is what the loop
            // below waits for.
            async.allowSceneActivation = false;

            while (0.9f > async.progress)
            {
                yield return new WaitForEndOfFrame();
            }

            async.allowSceneActivation = true;

            // Runs in the frame activation is allowed, without waiting for async.isDone.
            if (null != action)
            {
                action();
            }
        }

        public void Unload(string sceneName)
        {
            var scene = SceneManager.GetSceneByName(sceneName);

            // The specified scene is unloaded.
            if (scene.name != sceneName) { return; }

            // Passes an empty callback, since the unload routine only calls it when it is not
            // null.
            this.unloadAsync(sceneName, () => { } );
        }

        private void unloadAsync(string sceneName, Action action)
        {
            StartCoroutine(unloadSceneAsync(sceneName, action));
        }

        private IEnumerator unloadSceneAsync(string sceneName, Action action)
        {
            var scene = SceneManager.GetSceneByName(sceneName);

            // The specified scene is unloaded.
            if (scene.name != sceneName) { yield break; }

            // UnloadSceneAsync returns null when the scene cannot be unloaded.
            var async = SceneManager.UnloadSceneAsync(sceneName);

            // The specified scene can not be unloaded.
            if (async == null) { yield break; }

            while (!async.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            // Frees assets only the unloaded scene used, waits a frame, then forces a garbage
            // collection.
            Resources.UnloadUnusedAssets();
            yield return null;
            GC.Collect();

            if (null != action)
            {
                action();
            }
            yield return null;
        }

        public static bool IsSceneLoaded(string sceneName)
        {
            var scene = SceneManager.GetSceneByName(sceneName);
            return scene.name == sceneName;
        }
    }
}
