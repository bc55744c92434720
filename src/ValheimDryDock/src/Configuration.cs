/*
 * Binds the mod's settings to the BepInEx config file and exposes them as static entries. The dock
 * controller and the plugin read these entries each time they are used. BindConfig must run first,
 * because every entry stays null until it is called, and the plugin calls it from Awake.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimDryDock
{
    public static class Configuration
    {
        public static ConfigEntry<KeyCode> DockHotkey { get; private set; }
        public static ConfigEntry<KeyCode> UndockHotkey { get; private set; }
        public static ConfigEntry<float> SafetyClearanceBuffer { get; private set; }
        public static ConfigEntry<float> RaycastDistance { get; private set; }
        public static ConfigEntry<string> VerticalPostPrefab { get; private set; }
        public static ConfigEntry<string> AngledBracePrefab { get; private set; }

        /// <summary>
        /// This cooldown timestamp is written by both hotkeys. Starting at MinValue lets the first
        /// press pass the 600 ms check in Plugin.Update.
        /// </summary>
        public static System.DateTime LastActionTime = System.DateTime.MinValue;

        public static void BindConfig(ConfigFile config)
        {
            DockHotkey = config.Bind("Controls", "DockHotkey", KeyCode.Y, "Press to lift and dock the targeted ship.");
            UndockHotkey = config.Bind("Controls", "UndockHotkey", KeyCode.H, "Press to restore and release the targeted ship into water.");

            SafetyClearanceBuffer = config.Bind("Mechanics", "SafetyClearanceBuffer", 3.0f, "Vertical buffer clearance in meters added directly above the highest local wave crest.");
            RaycastDistance = config.Bind("Mechanics", "RaycastDistance", 30.0f, "Maximum distance targeting vector for ship selection scans.");

            VerticalPostPrefab = config.Bind("Assets", "VerticalPostPrefab", "wood_pole2", "Vanilla prefab used to build the center support columns.");
            AngledBracePrefab = config.Bind("Assets", "AngledBracePrefab", "wood_beam2_26", "Vanilla prefab used to build the dynamic angled side hull supports.");
        }
    }
}
