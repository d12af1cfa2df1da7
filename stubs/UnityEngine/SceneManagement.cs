// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement). Scenes are built
// by code that the host registers for each build index.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex)
        {
            this.buildIndex = buildIndex;
        }

        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> _sceneBuilders = new Dictionary<int, Action>();
        private static Scene _activeScene;

        public static event UnityAction<Scene, Scene> activeSceneChanged = (_, _) => { };

        public static Scene GetActiveScene() => _activeScene;

        /// <summary>
        /// Stand-in only: the code that builds the scene of this build index, as Unity loads it.
        /// </summary>
        public static void RegisterScene(int sceneBuildIndex, Action build)
        {
            _sceneBuilders[sceneBuildIndex] = build;
        }

        /// <summary>
        /// Destroys every object not kept with DontDestroyOnLoad, builds the scene registered for
        /// the index and raises activeSceneChanged.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (GameObject root in Engine.Roots.Where(r => !r.KeepOnLoad).ToList())
                Engine.DestroyNow(root);

            Scene previous = _activeScene;
            _activeScene = new Scene(sceneBuildIndex);
            if (_sceneBuilders.TryGetValue(sceneBuildIndex, out Action build))
                build();
            activeSceneChanged(previous, _activeScene);
        }
    }
}
