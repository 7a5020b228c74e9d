// Stand-in for the Unity engine, not Unity's code: console logging, input, camera, materials,
// audio (a console line per sound played), the application's data folder and the attributes the
// game's scripts use, written from their calls.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>The example sets what the player pressed or touched for the frames it runs.</summary>
    public static class Input
    {
        public static bool anyKey { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static Vector3 mousePosition { get; set; }

        public static int touchCount
        {
            get { return touches.Length; }
        }
    }

    public static class Application
    {
        /// <summary>A folder of this machine: the setting PERSISTENT_DATA_PATH, or the user's
        /// local application data folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "shelter");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Gives the first camera on any active object, with no check of tag or enabled state;
        /// Unity's main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get { return Object.FindObjectOfType<Camera>(); }
        }

        /// <summary>An orthographic view: the ray starts at the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(position);
        }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
        }

        /// <summary>
        /// This method is empty in this stub, so the value is dropped; Unity sets the named float
        /// property of the material's shader.
        /// </summary>
        public void SetFloat(string propertyName, float value)
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        private bool _playing;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        public void Play()
        {
            PlayDelayed(0f);
        }

        /// <summary>
        /// Playing here is only a console line, written at the call even when a delay is given;
        /// Unity starts the clip after the delay in seconds.
        /// </summary>
        public void PlayDelayed(float delay)
        {
            _playing = true;
            Console.WriteLine("~ sound: " + (clip ? clip.name : "(none)") + (loop ? " (loop)" : string.Empty) + (delay > 0f ? " after " + delay + " s" : string.Empty));
        }

        public void Stop()
        {
            if (_playing)
                Console.WriteLine("~ sound stopped: " + (clip ? clip.name : "(none)"));
            _playing = false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    /// <summary>
    /// This attribute is only a marker here, since AddComponent in this stub adds no required type;
    /// Unity adds the named component along with one that carries this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Scenes are builders the example registers: code that creates what a scene file holds.</summary>
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static string _pending;

        public static string ActiveSceneName { get; private set; }

        public static void Register(string sceneName, Action builder)
        {
            Builders[sceneName] = builder;
        }

        /// <summary>Like Unity, the load happens at the next frame boundary.</summary>
        public static void LoadScene(string sceneName)
        {
            _pending = sceneName;
        }

        internal static void CancelPending()
        {
            _pending = null;
        }

        internal static void LoadPending()
        {
            if (_pending == null)
                return;
            string sceneName = _pending;
            _pending = null;
            foreach (GameObject root in GameObject.roots.ToArray().Where(r => !r.keptOnLoad))
                Object.Destroy(root);
            ActiveSceneName = sceneName;
            Console.WriteLine("== scene: " + sceneName);
            if (Builders.TryGetValue(sceneName, out Action builder))
                builder();
            else
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: it is not registered.");
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private RectTransform _rectTransform;

        public Color color { get; set; }
        public Material material { get; set; }

        public RectTransform rectTransform
        {
            get { return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>()); }
        }
    }

    public class Image : Graphic
    {
        public bool preserveAspect { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public int resizeTextMaxSize { get; set; } = 40;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
