/*
 * Drives a full-screen UI image whose material, built at runtime from a serialized shader, draws a
 * circle whose radius opens or closes the view. Awake registers the instance with a Loader when
 * one is in the scene and resets the state. Start creates the material, and SetRadius can run
 * Start itself if it is called first. SetRadius records the radius for IsFadeOut, pushes it to the
 * shader and turns UI input off until the circle is fully open.
 */
using UI = UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.GUI
{
    [RequireComponent(typeof(UI.Image))]
    [RequireComponent(typeof(dfTweenColor))]
    public class CircleFader : MonoBehaviour
    {
        [SerializeField]
        private Shader circleFaderMaterialShader;

        [SerializeField]
        private string _radiusPropertyName = "_Radius";

        [SerializeField]
        private UI.Image _image;

        [SerializeField]
        private EventSystem _eventSystem;

        private Material circleFaderMaterial;

        private float _currentRadius;

        public static bool IsActive { get; set; }

        private void Awake()
        {
            // Registration happens only when a Loader object exists, so scenes without one keep a
            // fader that nothing reaches through Loader.
            if (FindObjectOfType<Loading.Loader>())
            {
                Loading.Loader.CircleFader = this;
            }
            _currentRadius = 0f;
            this._image.preserveAspect = true;
            IsActive = false;
        }

        private void Start()
        {
            if (!_eventSystem)
            {
                _eventSystem = FindObjectOfType<EventSystem>();
            }
            // The guard lets SetRadius call Start early without a second material being created
            // when Unity later calls Start.
            if (!circleFaderMaterial)
            {
                circleFaderMaterial = new Material(circleFaderMaterialShader);
                circleFaderMaterial.SetFloat("_Shape", 100f);
                _image.material = circleFaderMaterial;
            }
        }

        private void OnDestroy()
        {
            // The material was created here with new Material, so this component owns it and
            // destroys it.
            Destroy(circleFaderMaterial);
            circleFaderMaterial = null;
        }

        public void SetRadius(float _radius)
        {
            _currentRadius = _radius;

            // SetRadius may be called before Unity has run Start, for example by the Loader right
            // after Awake, so the material is built on demand.
            if (!circleFaderMaterial)
                Start();

            circleFaderMaterial.SetFloat(this._radiusPropertyName, _radius);
            this._image.material.SetFloat(this._radiusPropertyName, _radius);
            if (_eventSystem)
            {
                // At radius 0.5 the EventSystem is disabled and UI clicks are ignored; only from 1
                // upward is input accepted again.
                _eventSystem.enabled = _radius >= 1;
            }
        }

        public bool IsFadeOut
        {
            // True at the starting radius of 0 and for any negative radius.
            get { return _currentRadius <= 0; }
        }

        public void SetCircleFaderActive(bool active)
        {
            _image.enabled = active;
        }
    }
}
