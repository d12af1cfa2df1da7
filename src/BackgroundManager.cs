/*
 * Keeps one background prefab instance alive across scenes and picks it by the background id of
 * the active world. In Awake, the surviving singleton loads every Background asset from the
 * Resources "Backgrounds" folder into an id dictionary. It then subscribes to world and scene
 * changes and applies the current world's background. OnActiveWorldChanged moves the subscription
 * to the new world's BackgroundChanged event, and both paths end in SetBackground, which reuses
 * the instance, replaces it, or falls back to the first loaded background. Update places each new
 * instance once relative to the main camera, and a scene change only hides the instance.
 */
using System.Collections.Generic;
using MyBlocks.UI;
using PhoenixLib.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MyBlocks
{
    public class BackgroundManager : SingletonBehaviour<BackgroundManager>
    {
        #region Fields

        /// <summary>
        /// Keyed by Background.Id; if two assets share an id, the one loaded later overwrites the
        /// earlier entry in ReloadBackgrounds.
        /// </summary>
        private Dictionary<string, Background> _backgroundDictionary = new Dictionary<string, Background>();

        /// <summary>
        /// Added to the camera position when an instance is placed; with a camera at (0,0,-10) the
        /// background lands at (0,0,20).
        /// </summary>
        private Vector3 _offset = new Vector3(0, 0, 30);

        /// <summary>
        /// True once the current instance has been positioned; cleared when a new instance is
        /// created or the camera reference is lost, so the next Update places it again.
        /// </summary>
        private bool _attachedToMainCam;

        private Camera _mainCam;
        #endregion


        #region Properties

        public override bool KeepAliveBetweenScenes => true;
        #endregion

        #region Methods

        /// <summary>
        /// Loading background for active world and tracking changes on backgrounds/active worlds
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // A duplicate is destroyed before it subscribes, so only the kept instance listens to
            // world and scene events.
            if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            WorldManager.ActiveWorldChanged += OnActiveWorldChanged;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;

            ReloadBackgrounds();

            // Applies the background of whatever world is already active; a missing WorldManager
            // passes null, which makes SetBackground use the first loaded background.
            OnActiveWorldChanged(WorldManager.Instance?.ActiveWorld);
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                WorldManager.ActiveWorldChanged -= OnActiveWorldChanged;
                SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            }

            // Passing null unsubscribes from the current world's BackgroundChanged; it also runs
            // SetBackground(null), whose fallback instance is then destroyed just below.
            OnActiveWorldChanged(null);

            if (ActiveBackground != null)
            {
                Destroy(ActiveBackground);
                ActiveBackground = null;
            }


            base.OnDestroy();
        }

        void Update()
        {
            // Camera.main can be null, for example between scenes; losing the camera also clears
            // the attached flag, so the instance is placed again on the next camera found.
            if (_mainCam == null)
            {
                _attachedToMainCam = false;
                _mainCam = Camera.main;
                if (_mainCam == null)
                {
                    return; // cancel the method
                }
            }

            if (_attachedToMainCam == false && ActiveBackground != null)
            {

                _attachedToMainCam = true;
                // The position is set once per instance, so the background does not follow later
                // camera movement.
                ActiveBackground.transform.position = _mainCam.transform.position + _offset;

            }
        }

        public Background ActiveBackgroundData { get; private set; }
        
        public GameObject ActiveBackground {get;private set;}

        /// <summary>
        /// Applying background to show in the world
        /// </summary>
        
        public void SetBackground(string backgroundId)
        {
            // Same id with a live instance: the existing object is re-shown instead of being
            // destroyed and instantiated again.
            if (ActiveBackgroundData != null && ActiveBackgroundData.Id == backgroundId && ActiveBackground!=null)
            {
                if (!ActiveBackground.activeSelf)
                {
                    ActiveBackground.SetActive(true);
                }
                return;
            }
            
            if(ActiveBackground!=null)
                Destroy(ActiveBackground);

            _attachedToMainCam = false;
            ActiveBackgroundData = null;
            ActiveBackground = null;

            // A null or unknown id falls back to the first loaded background, so
            // SetBackground("missing") with assets [A, B] picks A; with no assets nothing is shown
            // and ActiveBackgroundData stays null.
            if (backgroundId==null || !_backgroundDictionary.TryGetValue(backgroundId, out Background background))
            {
                if(Backgrounds == null || Backgrounds.Length==0)
                    return;
                
                background = Backgrounds[0];

                if(background==null)
                    return;
            }

            ActiveBackgroundData = background;
            
            if(ActiveBackgroundData.BackgroundPrefab!=null)
                ActiveBackground = Instantiate(ActiveBackgroundData.BackgroundPrefab, transform);
        }

        /// <summary>
        /// Showing background in the scene if it's active
        /// </summary>
        public void ShowBackground()
        {
            if(ActiveBackground==null)
                return;
            
            ActiveBackground.SetActive(true);
        }

        /// <summary>
        /// Hiding background in the scene to maintain an empty scene
        /// </summary>

        public void HideBackground()
        {
            if (ActiveBackground == null)
                return;

            ActiveBackground.SetActive(false);
        }

        public Background[] Backgrounds { get; private set; }

        public bool IsValidBackgroundId(string backgroundId)
        {
            if (backgroundId == null)
                return false;
            
            return _backgroundDictionary.ContainsKey(backgroundId);
        }

        private World _currentWorld;
        /// <summary>
        /// Updating background data when something changes with the world or background
        /// </summary>
        private void OnActiveWorldChanged(World world)
        {
            // Unsubscribing from the previous world first stops an old world's BackgroundChanged
            // from still replacing the background.
            if(_currentWorld != null)
                _currentWorld.BackgroundChanged -= OnWorldBackgroundChanged;

            _currentWorld = world;
            
            if(_currentWorld != null)
                _currentWorld.BackgroundChanged += OnWorldBackgroundChanged;
            
            SetBackground(world?.BackgroundId);
        }
        private void OnWorldBackgroundChanged(string backgroundId)
        {
            SetBackground(backgroundId);
        }

        private void ReloadBackgrounds()
        {
            _backgroundDictionary.Clear();
            Backgrounds = Resources.LoadAll<Background>("Backgrounds");

            if (Backgrounds != null)
            {
                for (int i = 0; i < Backgrounds.Length; i++)
                {
                    _backgroundDictionary[Backgrounds[i].Id] = Backgrounds[i];
                }
            }
        }

        private void OnActiveSceneChanged(Scene fromScene, Scene toScene)
        {
            // Hides rather than destroys, so a later SetBackground with the same id only
            // re-activates the existing instance.
            HideBackground();
        }
        #endregion
        
    }
}
