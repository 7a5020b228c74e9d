using Assets.Scripts.GUI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Loading
{
    /// <summary>
    /// Loads the next level. One loader is kept across scenes; the CircleFader of each scene
    /// registers with it so that transitions can drive the fader.
    /// </summary>
    public class Loader : MonoBehaviour
    {
        public static string NextLevelName;

        public static CircleFader CircleFader;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Loads NextLevelName. This code has no loading screen to show, so the level loads
        /// directly either way.
        /// </summary>
        public static void GoToLoading(bool showLoadingScreen)
        {
            SceneManager.LoadScene(NextLevelName);
        }
    }
}
