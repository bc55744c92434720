/*
 * Runs the dry-dock plugin against a freshly built harbour. The constructor captures console
 * output and loads the plugin, and Dispose destroys every world object and deletes the config
 * file. Press simulates one frame: it optionally aims, sets the plugin's last-action time, holds
 * one key for a single Update and releases it. Results are read from ship transforms, the ZDO
 * docked flag, the player's last message, the log and the count of world pieces.
 */
using System.IO;
using System.Linq;
using Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ValheimDryDock.Tests
{
    public class DryDockTests : System.IDisposable
    {
        private const string ConfigPath = "BepInEx/config/com.github.calberia.valheimdrydock.cfg";
        private readonly StringWriter _log = new StringWriter();
        /// <summary>
        /// Field initializers run before the constructor body, so the harbour exists before the
        /// plugin loads; xUnit builds a new instance, and so a new harbour, for each test.
        /// </summary>
        private readonly Ship[] _ships = Harbour.Build();
        private GameObject _bepInEx;
        private Ship Karve => _ships[0];
        private Ship Longship => _ships[1];

        public DryDockTests()
        {
            System.Console.SetOut(_log);
            Load();
        }

        private void Load() => (_bepInEx = new GameObject("BepInEx_Manager")).AddComponent<Plugin>();

        public void Dispose()
        {
            // Destroying the manager sends OnDestroy to the plugin, which, as the first test
            // checks, removes its prefix on Ship.CustomFixedUpdate.
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>()) Object.Destroy(go);
            File.Delete(ConfigPath);
        }

        /// <summary>
        /// lastAction defaults to DateTime's minimum, far in the past; a value only 500 ms ago is
        /// refused in the last test.
        /// </summary>
        private void Press(KeyCode key, Vector3? aim = null, System.DateTime lastAction = default)
        {
            if (aim != null) Harbour.Aim(aim.Value);
            Configuration.LastActionTime = lastAction;
            Input.KeysDownThisFrame.Add(key);
            _bepInEx.SendMessage("Update");
            Input.KeysDownThisFrame.Clear();
        }

        private static ZDO Zdo(Ship ship) => ship.gameObject.GetComponent<ZNetView>().GetZDO();
        private static string Shown => Player.m_localPlayer.m_lastMessage;
        /// <summary>
        /// Matches by name prefix, since clones are named after their prefab plus "(Clone)"; the
        /// empty default counts every piece.
        /// </summary>
        private static int Pieces(string prefab = "") => Object.FindObjectsOfType<Piece>().Count(p => p.gameObject.name.StartsWith(prefab));

        [Fact]
        public void LoadWritesDefaultConfigAndPatchesShipUntilUnload()
        {
            string config = File.ReadAllText(ConfigPath);
            foreach (string setting in new[] { "DockHotkey = Y", "UndockHotkey = H", "SafetyClearanceBuffer = 3", "RaycastDistance = 30", "VerticalPostPrefab = wood_pole2", "AngledBracePrefab = wood_beam2_26" })
                Assert.Contains(setting, config);
            Assert.Contains("ValheimDryDock Structural System Module v1.1.0 Initialized.", _log.ToString());
            var update = AccessTools.Method(typeof(Ship), nameof(Ship.CustomFixedUpdate));
            Assert.Single(Harmony.GetPatchInfo(update).Prefixes);
            Object.Destroy(_bepInEx);
            Assert.Empty(Harmony.GetPatchInfo(update).Prefixes);
        }

        [Fact]
        public void DockLiftsShipByBufferOntoCradle()
        {
            Press(KeyCode.Y, Longship.transform.position);
            // The default buffer of 3 lifts the Longship from the 30 m sea to y 33 without moving
            // it sideways.
            Assert.Equal(new Vector3(14f, 33f, 18f), Longship.transform.position);
            Assert.Equal(1, Zdo(Longship).GetInt("DryDock_IsDocked", 0));
            Assert.True(Longship.gameObject.GetComponent<Rigidbody>().isKinematic);
            // Of 36 pieces, 12 are poles, so the other 24 come from the brace template.
            Assert.Equal(12, Pieces("wood_pole2"));
            Assert.Equal(36, Pieces());
            Assert.True(Object.FindObjectsOfType<Piece>().All(p => (p.transform.position - Longship.transform.position).magnitude < 10.5f));
            Assert.Equal("Dry Dock Secure: Raised +3.0m above sea level.", Shown);
        }

        [Fact]
        public void UndockAimedAtCradlePieceReturnsShipToSea()
        {
            Press(KeyCode.Y, Longship.transform.position);
            Object.Instantiate(ZNetScene.instance.m_prefabs[0], Longship.transform.position, Quaternion.identity);
            // The stray pole placed at the ship's spot is not part of the cradle, so it is the one
            // piece left. Aiming at the first cradle piece at height 30.8 passes below the raised
            // hull (y 31 to 35), so the ship is found through a cradle piece.
            Press(KeyCode.H, Object.FindObjectsOfType<Piece>()[0].transform.position with { y = 30.8f });
            Assert.Equal(new Vector3(14f, 30f, 18f), Longship.transform.position);
            Assert.Equal(20f, Longship.transform.rotation.eulerAngles.y, 3);
            Assert.Equal(1, Pieces());
            Assert.False(Longship.gameObject.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(0, Zdo(Longship).GetInt("DryDock_IsDocked", 1));
            Assert.Equal("Ship returned safely to the sea.", Shown);
        }

        [Fact]
        public void ShipDockedByAnotherPeerStaysFrozenWhileOthersFloat()
        {
            Zdo(Karve).Set("DryDock_IsDocked", 1);
            Zdo(Karve).SetOwner(2);
            // Each ship is lifted 3 m and ticked. The stub update snaps non-kinematic ships to 30,
            // so Karve staying at 33 shows the prefix froze it, although owner 2 is not the local
            // UID 1.
            foreach (Ship ship in _ships)
            {
                ship.transform.position += new Vector3(0f, 3f, 0f);
                ship.CustomFixedUpdate(0.02f);
            }
            Assert.Equal(33f, Karve.transform.position.y);
            Assert.True(Karve.gameObject.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(30f, Longship.transform.position.y);
        }

        [Fact]
        public void EditedConfigChangesHotkeyAndLift()
        {
            Object.Destroy(_bepInEx);
            // Only two keys are in the file, and the rest fall back to defaults. Y no longer
            // docks, while G with buffer 5.5 lifts 30 to 35.5.
            File.WriteAllText(ConfigPath, "[Controls]\nDockHotkey = G\n[Mechanics]\nSafetyClearanceBuffer = 5.5\n");
            Load();
            Press(KeyCode.Y, Karve.transform.position);
            Assert.Equal(30f, Karve.transform.position.y);
            Press(KeyCode.G);
            Assert.Equal(35.5f, Karve.transform.position.y);
        }

        [Fact]
        public void NoShipTargetedOrWardRefusesBothActions()
        {
            foreach (KeyCode key in new[] { KeyCode.Y, KeyCode.H })
            {
                // The point (0, 31, 25) lies 0.5 m above the raft's top at 30.5, so the ray hits
                // nothing. Aiming at the raft itself then meets the ward that admits only ID 7.
                Press(key, new Vector3(0f, 31f, 25f));
                Assert.Equal("No ship targeted.", Shown);
                Press(key, _ships[2].transform.position);
                Assert.Equal("Building access restricted by Ward protection.", Shown);
            }
            Assert.Equal(30f, _ships[2].transform.position.y);
        }

        [Fact]
        public void AlreadyDockedAndNotDockedAreRefused()
        {
            Press(KeyCode.H, Karve.transform.position);
            Assert.Equal("Targeted ship is not currently docked.", Shown);
            // A bare Y keeps the aim at Karve from the previous press, so it docks Karve and the
            // next Y is refused; 21 pieces is one cradle.
            Press(KeyCode.Y);
            Press(KeyCode.Y, Karve.transform.position);
            Assert.Equal("Targeted ship is already docked.", Shown);
            Assert.Equal(21, Pieces());
        }

        [Fact]
        public void MissingCradlePrefabIsLoggedAndShipDocksWithoutCradle()
        {
            // Removing index 1 drops the brace template, and then no pieces at all are placed, not
            // even poles.
            ZNetScene.instance.m_prefabs.RemoveAt(1);
            Press(KeyCode.Y, Karve.transform.position);
            Assert.Contains("[Error:ValheimDryDock] Configured cradle build prefabs are missing", _log.ToString());
            Assert.Equal(0, Pieces());
            Assert.Equal(1, Zdo(Karve).GetInt("DryDock_IsDocked", 0));
        }

        [Fact]
        public void DockedShipWithoutStoredPositionUndocksAtWaterLevel()
        {
            // The docked flag is set without a stored position, so undocking logs the warning and
            // drops the ship from 31 to the water level at its own x and z.
            Zdo(Karve).Set("DryDock_IsDocked", 1);
            Karve.transform.position += new Vector3(0f, 1f, 0f);
            Press(KeyCode.H, Karve.transform.position);
            Assert.Contains("[Warning:ValheimDryDock] ZDO reference data empty.", _log.ToString());
            Assert.Equal(new Vector3(-14f, 30f, 12f), Karve.transform.position);
        }

        [Fact]
        public void NoActionWhileChatMenuOrConsoleOpenOrWithin600Ms()
        {
            Harbour.Aim(Karve.transform.position);
            Chat.instance = new Chat { m_hasFocus = true };
            Press(KeyCode.Y);
            Chat.instance = null;
            Menu.m_visible = true;
            Press(KeyCode.Y);
            Menu.m_visible = false;
            Console.m_visible = true;
            Press(KeyCode.Y);
            Console.m_visible = false;
            Assert.Equal(30f, Karve.transform.position.y);
            Press(KeyCode.Y);
            // An H only 500 ms after the last action is refused, so Karve keeps the 33 gained from
            // the Y just before.
            Press(KeyCode.H, lastAction: System.DateTime.Now.AddMilliseconds(-500));
            Assert.Equal(33f, Karve.transform.position.y);
        }
    }
}
