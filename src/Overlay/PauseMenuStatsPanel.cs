using System.Collections.Generic;
using System.Text;
using LiveStatsMod.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LiveStatsMod.Overlay
{
    // The pause menu's "LiveStats" tab: a button on the quick menu that opens a panel with a
    // fuller readout of the current run and of each recorded day.
    internal static class PauseMenuStatsPanel
    {
        // A short placeholder: the schedule itself is not part of the mod's files.
        private const string StreamScheduleText = "<b>STREAM SCHEDULE</b>\nNo schedule set.";

        // One panel for each quick menu it was installed on.
        private static readonly Dictionary<QuickMenuManager, GameObject> Panels = new Dictionary<QuickMenuManager, GameObject>();

        public static void Install(QuickMenuManager menu)
        {
            if (Panels.ContainsKey(menu))
                return;

            Transform container = menu.menuContainer.transform;

            var button = new GameObject("LiveStats_TabButton", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Button));
            button.transform.SetParent(container);
            button.GetComponent<TextMeshProUGUI>().text = "LiveStats";

            // Hidden until the button is pressed.
            var panel = new GameObject("LiveStats_Panel", typeof(RectTransform), typeof(TextMeshProUGUI));
            panel.transform.SetParent(container);
            panel.GetComponent<TextMeshProUGUI>().richText = true;
            panel.SetActive(false);

            // A child of the panel, so it hides with it; placed beside the readout.
            var box = new GameObject("LiveStats_StreamSchedule", typeof(RectTransform), typeof(TextMeshProUGUI));
            box.transform.SetParent(panel.transform);
            box.GetComponent<RectTransform>().anchoredPosition = new Vector2(420f, 0f);
            box.GetComponent<TextMeshProUGUI>().text = StreamScheduleText;

            var refresher = panel.AddComponent<PanelRefresher>();
            refresher.Box = box;

            button.GetComponent<Button>().onClick.AddListener(() => panel.SetActive(true));
            Panels[menu] = panel;
        }

        public static void Close()
        {
            foreach (GameObject panel in Panels.Values)
                panel.SetActive(false);
        }

        // Rebuilds the readout every frame while the panel is open, so the run timers move.
        private class PanelRefresher : MonoBehaviour
        {
            public GameObject Box;

            private void Update()
            {
                var text = new StringBuilder(StatsSummaryText.Build(true));
                foreach (DaySnapshot day in LiveStats.DayHistory)
                {
                    text.AppendLine();
                    text.Append(StatsSummaryText.BuildForDay(day, true));
                }

                GetComponent<TextMeshProUGUI>().text = text.ToString();
                Box.SetActive(Plugin.ShowStreamSchedule.Value);
            }
        }
    }
}
