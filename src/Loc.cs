/*
 * Holds the interface language flag. Detect sets it from the config setting, or from the game's
 * selected language on Auto, and T returns the Russian or English text.
 */
using UnityEngine;
using BepInEx.Configuration;

namespace Primerochnaya
{
    public static class Loc
    {
        public static bool Ru = true;

        public static void Detect()
        {
            string cfg = Plugin.Language != null ? Plugin.Language.Value : "Auto";
            if (cfg == "Russian") { Ru = true; return; }
            if (cfg == "English") { Ru = false; return; }
            string chosen = "English";
            try { if (Localization.instance != null) chosen = Localization.instance.GetSelectedLanguage(); }
            catch { }
            // Ukrainian and Belarusian also get Russian.
            Ru = chosen == "Russian" || chosen == "Ukrainian" || chosen == "Belarusian";
        }

        public static string T(string ru, string en) { return Ru ? ru : en; }
    }
}
