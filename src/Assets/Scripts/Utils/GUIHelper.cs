using System.Collections;
using Assets.Scripts.GUI;
using Loading;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class GUIHelper
    {
        /// <summary>
        /// Called when a transition has finished.
        /// </summary>
        public delegate void Concluder(bool flag);

        /// <summary>
        /// Opens (fadeIn) or closes the circle fader over the time, after the delay. While it runs
        /// CircleFader.IsActive is set; the concluder is called with concluderFlag at the end.
        /// </summary>
        /// <param name="waitForOtherFade">Starts only once a fade that is running has ended.</param>
        /// <param name="hideWhenOpen">Hides the fader's image once it is fully open.</param>
        /// <param name="fader">The fader to drive; by default the one registered with the loader.</param>
        public static IEnumerator DoCircleFade(bool fadeIn, float time, float delay = 0f, bool waitForOtherFade = false, bool hideWhenOpen = false, Concluder concluder = null, bool concluderFlag = false, CircleFader fader = null)
        {
            while (waitForOtherFade && CircleFader.IsActive)
                yield return null;
            CircleFader.IsActive = true;
            if (delay > 0f)
                yield return new WaitForSeconds(delay);
            if (fader == null)
                fader = Loader.CircleFader;
            if (fader != null)
            {
                fader.SetCircleFaderActive(true);
                float start = Time.time;
                float progress = 0f;
                while (progress < 1f)
                {
                    progress = time > 0f ? Mathf.Clamp01((Time.time - start) / time) : 1f;
                    fader.SetRadius(fadeIn ? progress : 1f - progress);
                    if (progress < 1f)
                        yield return null;
                }
                if (fadeIn && hideWhenOpen)
                    fader.SetCircleFaderActive(false);
            }
            CircleFader.IsActive = false;
            if (concluder != null)
                concluder(concluderFlag);
        }
    }
}
