using System;
using HarmonyLib;
using UnityEngine;
using TMPro;
using LiveStatsMod.Stats;

namespace LiveStatsMod.Overlay
{
    // Drives the HUD overlay each frame. Renders into the HUD's existing
    // control-tip lines rather than spawning its own UI, and survives scene
    // loads via DontDestroyOnLoad. Clears its own lines whenever the local
    // player's quick menu is open.
    internal partial class OverlayDriver : MonoBehaviour
    {
        // Extra line cloned from controlTipLines[3] and placed one line
        // further down, for the held shotgun's safety status. Created lazily,
        // once, so it keeps that line's RectTransform/TMP settings.
        private TextMeshProUGUI _safetyLine;

        private void Tick()
        {
            // Checked before the enabled flag so the key can turn the overlay back on.
            HandleToggleKeybind();

            if (!Plugin.OverlayEnabled.Value)
                return;
            // Outside a save file the HUD lines are left to the game.
            if (!LiveStats.InSaveFile)
                return;

            HUDManager hud = HUDManager.Instance;
            if (hud == null || hud.controlTipLines == null)
                return;

            GameNetcodeStuff.PlayerControllerB player = GameNetworkManager.Instance != null
                ? GameNetworkManager.Instance.localPlayerController
                : null;

            // The quick menu and this overlay draw to the same screen lines.
            if (player != null && player.quickMenuManager != null && player.quickMenuManager.isMenuOpen)
            {
                // Blanking the lines every frame the menu is open keeps the overlay from drawing
                // over the menu.
                ClearLines(hud);
                return;
            }

            string moonLine = "Moon: In Orbit";
            if (LiveStats.IsLanded)
            {
                moonLine = "Moon: " + (string.IsNullOrEmpty(LiveStats.MoonName) ? "-" : LiveStats.MoonName);
                // Uses line 1's font because the glyph is drawn on that line.
                string glyph = GetWeatherGlyph(GetLineFont(hud, 1), LiveStats.Weather);
                if (!string.IsNullOrEmpty(glyph))
                {
                    moonLine += " " + glyph;
                }
            }

            string partyLabel = PartySizeLabel();
            string dayLine = string.IsNullOrEmpty(partyLabel)
                ? $"Day: {LiveStats.DayNumber}"
                : $"Day: {LiveStats.DayNumber} | {partyLabel}";

            SetLine(hud, 0, dayLine);
            SetLine(hud, 1, moonLine);
            SetLine(hud, 2, $"Quota {LiveStats.QuotaNumber}: ${LiveStats.ProfitQuota}");
            SetLine(hud, 3, $"Avg Loot/Day: ${LiveStats.AverageScrapPerDay()}");

            // Runs after the four lines are written; the extra line copies line 3's settings.
            UpdateSafetyLine(hud);
        }

        // Hidden when not holding a shotgun, so it only shows up once
        // someone actually picks one up.
        private void UpdateSafetyLine(HUDManager hud)
        {
            // Returns early and stays null until the HUD has at least four tip lines with
            // RectTransforms, so the next frame tries again.
            EnsureSafetyLine(hud);
            if (_safetyLine == null)
                return;

            GameNetcodeStuff.PlayerControllerB player = GameNetworkManager.Instance != null
                ? GameNetworkManager.Instance.localPlayerController
                : null;
            ShotgunItem shotgun = player != null ? player.currentlyHeldObjectServer as ShotgunItem : null;

            if (shotgun == null)
            {
                _safetyLine.gameObject.SetActive(false);
                return;
            }

            _safetyLine.gameObject.SetActive(true);
            // Set every frame, because the game may change this line's settings.
            _safetyLine.enableWordWrapping = false;
            _safetyLine.text = shotgun.safetyOn
                ? "Turn safety off: [Q]"
                : "Turn safety on: [Q]";
        }

        private void EnsureSafetyLine(HUDManager hud)
        {
            if (_safetyLine != null)
                return;

            if (hud.controlTipLines == null || hud.controlTipLines.Length < 4)
                return;

            TextMeshProUGUI target = hud.controlTipLines[3];
            TextMeshProUGUI source = hud.controlTipLines[2];
            if (target == null || source == null)
                return;

            var targetRect = target.GetComponent<RectTransform>();
            var sourceRect = source.GetComponent<RectTransform>();
            if (targetRect == null || sourceRect == null)
                return;

            // The copy is parented beside line 3, so it shares that line's layout space.
            GameObject cloneObject = UnityEngine.Object.Instantiate(target.gameObject, target.transform.parent);
            cloneObject.name = "LiveStats_SafetyLine";

            var cloneRect = cloneObject.GetComponent<RectTransform>();
            // Continue the block one line down, using the spacing between
            // lines 2 and 3.
            Vector2 spacing = targetRect.anchoredPosition - sourceRect.anchoredPosition;
            // Example: if line 2 is at y=-20 and line 3 at y=-40, the copy goes to y=-60.
            cloneRect.anchoredPosition = targetRect.anchoredPosition + spacing;

            _safetyLine = cloneObject.GetComponent<TextMeshProUGUI>();
            _safetyLine.text = "";
            // Starts hidden until a shotgun is held.
            cloneObject.SetActive(false);
        }

        private void ClearLines(HUDManager hud)
        {
            for (int i = 0; i < hud.controlTipLines.Length; i++)
            {
                SetLine(hud, i, "");
            }

            if (_safetyLine != null)
                _safetyLine.gameObject.SetActive(false);
        }

        // Stops and clears the HUD's pending forceChangeTextCoroutine, if any.
        private static void StopLingeringVanillaCoroutine()
        {
            HUDManager hud = HUDManager.Instance;
            if (hud == null)
                return;

            // The field is private, so it is read and cleared through reflection; setting it to
            // null means the HUD no longer sees a coroutine.
            var coroutineData = Traverse.Create(hud).Field("forceChangeTextCoroutine");
            Coroutine coroutine = coroutineData.GetValue<Coroutine>();
            if (coroutine == null)
                return;

            hud.StopCoroutine(coroutine);
            coroutineData.SetValue(null);
        }

        private void HandleToggleKeybind()
        {
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard == null || !keyboard.oKey.wasPressedThisFrame)
                return;

            GameNetcodeStuff.PlayerControllerB player = GameNetworkManager.Instance != null
                ? GameNetworkManager.Instance.localPlayerController
                : null;
            if (player == null)
                return;
            // The O key is ignored while typing, so typing the letter does not toggle the overlay.
            if (player.inTerminalMenu || player.isTypingChat)
                return;
            if (player.quickMenuManager != null && player.quickMenuManager.isMenuOpen)
                return;

            Plugin.OverlayEnabled.Value = !Plugin.OverlayEnabled.Value;

            if (Plugin.OverlayEnabled.Value)
            {
                // Stops the HUD's own tip-text coroutine, so it does not overwrite the lines after
                // the overlay turns back on.
                StopLingeringVanillaCoroutine();
                return;
            }

            HUDManager hud = HUDManager.Instance;
            if (hud != null && hud.controlTipLines != null)
            {
                ClearLines(hud);
            }

            // Restore the held item's own control tips.
            player.currentlyHeldObjectServer?.SetControlTipsForItem();
        }

        private static string PartySizeLabel()
        {
            // A count of zero gives an empty label, and the day line then leaves out the
            // separator.
            return LiveStats.ActiveCrewCount() switch
            {
                0 => "",
                1 => "Solo",
                2 => "Duos",
                3 => "Trios",
                _ => "Squads",
            };
        }

        private static TMP_FontAsset GetLineFont(HUDManager hud, int index)
        {
            if (index >= hud.controlTipLines.Length || hud.controlTipLines[index] == null)
                return null;

            return hud.controlTipLines[index].font;
        }

        private static string GetWeatherGlyph(TMP_FontAsset font, string weather)
        {
            if (font == null)
                return "";

            char glyph = weather switch
            {
                "None" => '☀', // U+2600 BLACK SUN WITH RAYS
                "DustClouds" => '☁', // U+2601 CLOUD
                "Rainy" => '☂', // U+2602 UMBRELLA
                "Stormy" => '⚡', // U+26A1 HIGH VOLTAGE
                "Foggy" => '☁', // CLOUD again, no true fog glyph
                "Flooded" => '≈', // U+2248 ALMOST EQUAL TO, reads as water/waves
                "Eclipsed" => '☾', // U+263E LAST QUARTER MOON
                _ => '\0',
            };

            // Only show glyphs the line's font can actually render.
            if (glyph == '\0' || !font.HasCharacter(glyph, searchFallbacks: true, tryAddCharacter: true))
                return "";

            return glyph.ToString();
        }

        private static void SetLine(HUDManager hud, int index, string text)
        {
            // An index past the array or an empty slot is skipped, so a HUD with fewer lines still
            // works.
            if (index >= hud.controlTipLines.Length || hud.controlTipLines[index] == null)
                return;

            TextMeshProUGUI line = hud.controlTipLines[index];
            // Word wrapping is turned off so long text stays on one line and does not spill onto
            // the next tip.
            line.enableWordWrapping = false;
            line.text = text;
        }
    }
}
