using System;
using HarmonyLib;
using LiveStatsMod.Stats;

namespace LiveStatsMod.Patches
{
    // Intercepts "message ..." terminal commands before vanilla parsing.
    //   message clear          -> clears the custom on-screen message
    //   message add <text>     -> appends to the existing message
    //   message <text>         -> sets the message to just <text>
    // Returns false to skip the terminal's own parsing (and its "not a valid
    // command" result) whenever the command is ours; otherwise falls through
    // and leaves the terminal fully untouched.
    [HarmonyPatch(typeof(Terminal), "ParsePlayerSentence")]
    internal static class TerminalMessageCommandPatch
    {
        private const string ClearCommand = "message clear";
        private const string AddPrefix = "message add ";
        private const string MessagePrefix = "message ";

        private static bool Prefix(Terminal __instance, ref TerminalNode __result)
        {
            // textAdded counts the characters typed since the last node, so this takes just the
            // player's own input from the end of the screen text.
            string playerInput = __instance.screenText.text
                .Substring(__instance.screenText.text.Length - __instance.textAdded);

            // Ignore trailing punctuation, e.g. "message clear.".
            playerInput = playerInput.Trim().TrimEnd('.', '!', '?');

            // Checked before the "message " prefix, which would otherwise treat "clear" as the new
            // message text.
            if (string.Equals(playerInput, ClearCommand, StringComparison.OrdinalIgnoreCase))
            {
                LiveStats.OnScreenMessage = "";
                __result = MakeNode("Message cleared.");
                return false;
            }

            // Checked before the plain "message " prefix, which also matches "message add ..." and
            // would set the message to "add ...". The input was trimmed, so its space is put back to
            // let a bare "message add" reach the guard below.
            string addInput = playerInput + " ";
            if (addInput.Length >= AddPrefix.Length &&
                addInput.Substring(0, AddPrefix.Length).Equals(AddPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string addition = addInput.Substring(AddPrefix.Length).Trim();
                if (string.IsNullOrEmpty(addition))
                    return true; // nothing to add; let the terminal handle the bare command

                // Appending to an empty message adds no leading space.
                LiveStats.OnScreenMessage = string.IsNullOrEmpty(LiveStats.OnScreenMessage)
                    ? addition
                    : LiveStats.OnScreenMessage + " " + addition;
                __result = MakeNode("Message updated: \"" + LiveStats.OnScreenMessage + "\"");
                return false;
            }

            // A strict length check means a bare "message " falls through to the terminal.
            if (playerInput.Length > MessagePrefix.Length &&
                playerInput.Substring(0, MessagePrefix.Length).Equals(MessagePrefix, StringComparison.OrdinalIgnoreCase))
            {
                string newMessage = playerInput.Substring(MessagePrefix.Length).Trim();
                if (string.IsNullOrEmpty(newMessage))
                    return true;

                LiveStats.OnScreenMessage = newMessage;
                __result = MakeNode("Message set: \"" + newMessage + "\"");
                return false;
            }

            return true;
        }

        private static TerminalNode MakeNode(string text)
        {
            var node = UnityEngine.ScriptableObject.CreateInstance<TerminalNode>();
            // The trailing newline is added here, so callers pass the text without one.
            node.displayText = text + "\n";
            // Replaces the screen contents, so the reply is not shown after the typed command.
            node.clearPreviousText = true;
            return node;
        }
    }
}
