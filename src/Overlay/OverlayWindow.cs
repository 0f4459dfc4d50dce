using LiveStatsMod.Stats;
using UnityEngine;

namespace LiveStatsMod.Overlay
{
    // Draws the viewer note (set by the terminal's "message" commands) on screen with Unity's
    // immediate-mode GUI.
    internal class OverlayWindow
    {
        // The note to draw this frame, or null when nothing is drawn.
        private string _note;

        public void Update()
        {
            // Shown only while the overlay is on, a save is loaded and the note is not empty.
            bool show = Plugin.OverlayEnabled.Value && LiveStats.InSaveFile && !string.IsNullOrEmpty(LiveStats.OnScreenMessage);
            _note = show ? LiveStats.OnScreenMessage : null;
        }

        public void Draw()
        {
            if (_note != null)
                GUI.Label(new Rect(20f, 20f, 600f, 40f), _note);
        }
    }
}
