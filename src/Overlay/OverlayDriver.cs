/*
 * A Unity component that stays alive across scene loads, runs Tick every frame with any exception
 * logged instead of rethrown, then updates and draws the OverlayWindow it creates in Awake.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace LiveStatsMod.Overlay
{
    internal partial class OverlayDriver : MonoBehaviour
    {
        private OverlayWindow _window;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            _window = new OverlayWindow();
        }

        private void OnDestroy()
        {
            Plugin.Log?.LogWarning("OverlayDriver was destroyed - HUD updates will stop until relaunch.");
        }

        private void Update()
        {
            // Catching here means a failing Tick still lets the window update this frame and keeps
            // later frames running.
            try
            {
                Tick();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"Overlay update failed: {ex}");
            }

            _window?.Update();
        }

        private void OnGUI()
        {
            _window?.Draw();
        }
    }
}
