/*
 * No-op mobile input hooks: registering always returns id 0, and neither method ever calls its
 * callback.
 */
using System;

namespace WebGLSupport
{
    class WebGLInputMobilePlugin
    {
        
        public static int WebGLInputMobileRegister(Action<int> OnTouchEnd)
        {
            return 0;
        }

        public static void WebGLInputMobileOnFocusOut(int id, Action<int> OnFocusOut)
        {
            
        }
    }
}
