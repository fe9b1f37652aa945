using UnityEngine;

namespace MELDETIX.Tools
{
    public static class MELDETIXInputManager
    {
        static bool IsInited = false;
        public static readonly string altkey = "AltActiveKeyIDENSYS";
        public static void Init()
        {
            // This guard registers the key only once, however many times Init is called.
            if (IsInited) { return; }
            IsInited = true;

            ModAPI.RegisterInput("Alternative Power Button (MELDETIX, HTR, BN, CSM, etc)", altkey, KeyCode.H);
        }
    }
}
