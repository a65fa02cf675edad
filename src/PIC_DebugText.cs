/*
 * Sends blue-tinted status messages and shortens long text for display.
 */
using RimWorld;
using Verse;

namespace PIC
{
    public static class PIC_DebugText
    {
        public const string Blue = "#4AA3FF";

        public static void BlueMessage(string text)
        {
            // Each message is wrapped in a rich-text color tag and sent both as a non-historical
            // on-screen message and to the log.
            string colored = "<color=" + Blue + ">" + text + "</color>";

            Messages.Message(
                colored,
                MessageTypeDefOf.NeutralEvent,
                false);

            Log.Message(colored);
        }

        public static string TrimForMessage(string text, int max = 260)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Longer text keeps its first max characters plus "...", so a 300-character string
            // with the default 260 comes back 263 long. Null or empty text is returned unchanged.
            if (text.Length <= max)
                return text;

            return text.Substring(0, max) + "...";
        }
    }
}
