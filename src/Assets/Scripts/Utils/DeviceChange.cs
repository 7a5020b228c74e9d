using System;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Tells listeners when the device is turned. Only a device raises it.
    /// </summary>
    public static class DeviceChange
    {
        public static event Action<DeviceOrientation> OnOrientationChange;
    }
}
