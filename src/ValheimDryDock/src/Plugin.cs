/*
 * On load, binds the configuration and applies every Harmony patch in the assembly; each frame,
 * polls the dock and undock hotkeys. Input is ignored when there is no local player or while chat,
 * menu or console is open. A 600 ms cooldown on the shared timestamp spaces actions apart.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ValheimDryDock
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInProcess("valheim.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.github.calberia.valheimdrydock";
        public const string ModName = "ValheimDryDock";
        public const string ModVersion = "1.1.0";

        public static Plugin Instance { get; private set; }
        public static BepInEx.Logging.ManualLogSource ModLogger;

        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            ModLogger = Logger;

            Configuration.BindConfig(Config);

            _harmony = new Harmony(ModGUID);
            _harmony.PatchAll();

            ModLogger.LogInfo($"{ModName} Structural System Module v{ModVersion} Initialized.");
        }

        private void Update()
        {
            if (Player.m_localPlayer == null || Chat.instance?.HasFocus() == true || Menu.IsVisible() || Console.IsVisible())
            {
                return;
            }

            if (System.DateTime.Now < Configuration.LastActionTime.AddMilliseconds(600))
            {
                return;
            }

            if (Input.GetKeyDown(Configuration.DockHotkey.Value))
            {
                Configuration.LastActionTime = System.DateTime.Now;
                DryDockController.ExecuteDock();
            }
            // Both keys are tested after a single cooldown check, so pressing both in the same
            // frame runs dock and then undock.
            if (Input.GetKeyDown(Configuration.UndockHotkey.Value))
            {
                Configuration.LastActionTime = System.DateTime.Now;
                DryDockController.ExecuteUndock();
            }
        }

        /// <summary>
        /// Removes only the patches made under this plugin's Harmony id.
        /// </summary>
        private void OnDestroy() => _harmony?.UnpatchSelf();
    }
}
