/*
 * Lifts a targeted ship onto a cradle of spawned build pieces and later lowers it back.
 * ExecuteDock and ExecuteUndock each find the ship by a camera raycast, check ward access and take
 * network ownership before changing anything. Their state lives on the ship's ZDO: a docked flag,
 * plus the position and rotation from before the lift, which undocking restores. Cradle pieces
 * carry their own ZDO marker, so undocking removes only pieces spawned here.
 */
using Splatform;
using UnityEngine;

namespace ValheimDryDock
{
    public static class DryDockController
    {
        /// <summary>
        /// This key is internal so the physics patch can read the same flag. A value of 1 means
        /// docked, and a missing key reads as 0.
        /// </summary>
        internal const string ZdoKeyDocked = "DryDock_IsDocked";
        private const string ZdoKeyOrigPos = "DryDock_OrigPos";
        private const string ZdoKeyOrigRot = "DryDock_OrigRot";
        /// <summary>
        /// Set to 1 on each spawned cradle piece. DemolishCradleSubstructures requires it before
        /// destroying anything.
        /// </summary>
        private const string ZdoKeyCradle = "DryDock_Cradle";

        public static void ExecuteDock()
        {
            try
            {
                Ship ship = FindTargetShip();
                if (ship == null)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "No ship targeted.");
                    return;
                }

                ZNetView nview = ship.gameObject.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                if (!PrivateArea.CheckAccess(ship.transform.position, 0f, true))
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Building access restricted by Ward protection.");
                    return;
                }

                // ClaimOwnership may not take effect at once, so ownership is checked again. If it
                // still fails, docking stops with a retry prompt instead of writing the ZDO as a
                // non-owner.
                if (!nview.IsOwner()) nview.ClaimOwnership();
                if (!nview.IsOwner())
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Network link sync deferred. Try again.");
                    return;
                }

                if (nview.GetZDO().GetInt(ZdoKeyDocked, 0) == 1)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Targeted ship is already docked.");
                    return;
                }

                Vector3 currentPos = ship.transform.position;
                float maxWaveCrest = Floating.GetLiquidLevel(currentPos, 0f, LiquidType.All);
                // The lift brings the ship to the water level plus the buffer, and never less than
                // the buffer. Example with buffer 3: water at 30.2 and ship y at 29.8 give 0.4 + 3
                // = 3.4 m. A ship already at y 31 gives -1 + 3 = 2, which is raised to 3.
                float requiredLift = (maxWaveCrest - currentPos.y) + Configuration.SafetyClearanceBuffer.Value;
                if (requiredLift < Configuration.SafetyClearanceBuffer.Value)
                    requiredLift = Configuration.SafetyClearanceBuffer.Value;

                // Saved before any movement so undocking can put the ship back exactly where it
                // floated.
                nview.GetZDO().Set(ZdoKeyOrigPos, currentPos);
                nview.GetZDO().Set(ZdoKeyOrigRot, ship.transform.rotation.eulerAngles);

                // Velocities are cleared before the body is made kinematic, so no motion carries
                // over while the ship is held in the air.
                Rigidbody body = ship.gameObject.GetComponent<Rigidbody>();
                if (body != null)
                {
                    body.linearVelocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                    body.isKinematic = true;
                }

                Bounds hullBounds = CalculateHullBounds(ship);
                float hullLength = hullBounds.size.z;
                float hullWidth = hullBounds.size.x;

                Vector3 elevatedPos = currentPos + new Vector3(0f, requiredLift, 0f);
                ship.transform.position = elevatedPos;
                nview.GetZDO().SetPosition(elevatedPos);

                // The cradle is placed relative to the ship's transform, so it must be built after
                // the ship reaches its raised position.
                ConstructCradle(ship, hullLength, hullWidth);

                nview.GetZDO().Set(ZdoKeyDocked, 1);
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, $"Dry Dock Secure: Raised +{requiredLift:F1}m above sea level.");
            }
            catch (System.Exception e)
            {
                Plugin.ModLogger.LogError($"Exception during ExecuteDock processing sequence: {e}");
            }
        }

        public static void ExecuteUndock()
        {
            try
            {
                Ship ship = FindTargetShip();
                if (ship == null)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "No ship targeted.");
                    return;
                }

                ZNetView nview = ship.gameObject.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                if (!PrivateArea.CheckAccess(ship.transform.position, 0f, true))
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Building access restricted by Ward protection.");
                    return;
                }

                if (!nview.IsOwner()) nview.ClaimOwnership();
                if (!nview.IsOwner()) return;

                if (nview.GetZDO().GetInt(ZdoKeyDocked, 0) == 0)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Targeted ship is not currently docked.");
                    return;
                }

                Vector3 origPos = nview.GetZDO().GetVec3(ZdoKeyOrigPos, Vector3.zero);
                Vector3 origRotEulers = nview.GetZDO().GetVec3(ZdoKeyOrigRot, Vector3.zero);

                // Vector3.zero doubles as the missing-data value. In that case the ship drops
                // straight down to the water level at its current spot, and the rotation read
                // alongside also falls back to zero, which is identity.
                if (origPos == Vector3.zero)
                {
                    Plugin.ModLogger.LogWarning("ZDO reference data empty. Falling back to dynamic water calculations.");
                    origPos = ship.transform.position;
                    origPos.y = Floating.GetLiquidLevel(origPos, 0f, LiquidType.All);
                }

                // This runs before the ship moves because the removal sphere is centred on the
                // ship's current raised position, where the cradle was built.
                DemolishCradleSubstructures(ship);

                ship.transform.position = origPos;
                ship.transform.rotation = Quaternion.Euler(origRotEulers);
                nview.GetZDO().SetPosition(origPos);

                Rigidbody body = ship.gameObject.GetComponent<Rigidbody>();
                if (body != null)
                {
                    body.isKinematic = false;
                    body.WakeUp();
                }

                nview.GetZDO().Set(ZdoKeyDocked, 0);
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Ship returned safely to the sea.");
            }
            catch (System.Exception e)
            {
                Plugin.ModLogger.LogError($"Exception during ExecuteUndock processing sequence: {e}");
            }
        }

        /// <summary>
        /// Casts a ray along the camera view up to RaycastDistance. A hit on any part of a ship
        /// returns that Ship. Otherwise the first Ship among vehicle-layer colliders within 4 m of
        /// the hit point is used. Returns null when the ray hits nothing.
        /// </summary>
        private static Ship FindTargetShip()
        {
            Transform camTransform = GameCamera.instance.transform;
            Ray ray = new Ray(camTransform.position, camTransform.forward);
            int layerMask = LayerMask.GetMask("piece", "item", "viewblock", "vehicle");

            if (Physics.Raycast(ray, out RaycastHit hit, Configuration.RaycastDistance.Value, layerMask))
            {
                Ship ship = hit.collider.gameObject.GetComponentInParent<Ship>();
                if (ship != null) return ship;

                Collider[] nearby = Physics.OverlapSphere(hit.point, 4.0f, LayerMask.GetMask("vehicle"));
                foreach (var col in nearby)
                {
                    Ship s = col.gameObject.GetComponentInParent<Ship>();
                    if (s != null) return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Combines the bounds of all non-trigger colliders while the ship is turned to identity
        /// rotation. The world-aligned box then matches the hull's own axes, so size.z is the
        /// length and size.x is the width at any heading. The heading is restored afterwards.
        /// </summary>
        private static Bounds CalculateHullBounds(Ship ship)
        {
            Bounds totalBounds = new Bounds(ship.transform.position, Vector3.zero);
            Quaternion heading = ship.transform.rotation;
            ship.transform.rotation = Quaternion.identity;
            // Collider bounds come from the physics scene, which does not reflect the temporary
            // rotation until transforms are synced.
            Physics.SyncTransforms();
            Collider[] colliders = ship.gameObject.GetComponentsInChildren<Collider>();
            bool initialized = false;

            foreach (Collider col in colliders)
            {
                if (col.isTrigger) continue;

                if (!initialized)
                {
                    totalBounds = col.bounds;
                    initialized = true;
                }
                else totalBounds.Encapsulate(col.bounds);
            }
            ship.transform.rotation = heading;
            return totalBounds;
        }

        private static void ConstructCradle(Ship ship, float length, float width)
        {
            GameObject postPrefab = ZNetScene.instance.GetPrefab(Configuration.VerticalPostPrefab.Value);
            GameObject beamPrefab = ZNetScene.instance.GetPrefab(Configuration.AngledBracePrefab.Value);

            if (postPrefab == null || beamPrefab == null)
            {
                Plugin.ModLogger.LogError("Configured cradle build prefabs are missing from the game's internal ZNetScene database.");
                return;
            }

            // Uses at least four stations about 1.8 m apart, running from one end of the hull to
            // the other. Example: a length of 10 gives ceil(5.56) = 6 stations with spacing 10 / 5
            // = 2 and offsets -5, -3, -1, 1, 3, 5. Each station gets one post and two braces, so
            // 18 pieces in all.
            int segments = Mathf.Max(4, Mathf.CeilToInt(length / 1.8f));
            float spacing = length / (segments - 1);

            for (int i = 0; i < segments; i++)
            {
                float zOffset = -(length / 2f) + (i * spacing);

                Vector3 centerLocal = new Vector3(0f, -0.4f, zOffset);
                Vector3 centerWorld = ship.transform.TransformPoint(centerLocal);
                BuildPieceServerSide(postPrefab, centerWorld, ship.transform.rotation);

                // The braces sit 0.45 of the hull width either side of the centreline. They are
                // tilted 26 degrees in opposite directions about the ship's forward axis, so the
                // two sides mirror each other.
                Vector3 leftLocal = new Vector3(-width * 0.45f, -0.2f, zOffset);
                Vector3 leftWorld = ship.transform.TransformPoint(leftLocal);
                Quaternion leftAngle = ship.transform.rotation * Quaternion.Euler(0f, 0f, -26f);
                BuildPieceServerSide(beamPrefab, leftWorld, leftAngle);

                Vector3 rightLocal = new Vector3(width * 0.45f, -0.2f, zOffset);
                Vector3 rightWorld = ship.transform.TransformPoint(rightLocal);
                Quaternion rightAngle = ship.transform.rotation * Quaternion.Euler(0f, 0f, 26f);
                BuildPieceServerSide(beamPrefab, rightWorld, rightAngle);
            }
        }

        private static void BuildPieceServerSide(GameObject prefab, Vector3 worldPosition, Quaternion rotation)
        {
            if (prefab.GetComponent<Piece>() == null) return;

            GameObject instance = Object.Instantiate(prefab, worldPosition, rotation);
            ZNetView nview = instance.GetComponent<ZNetView>();

            if (nview != null && nview.IsValid())
            {
                nview.GetZDO().SetOwner(ZNet.GetUID());
                nview.GetZDO().Set(ZdoKeyCradle, 1);

                Piece piece = instance.GetComponent<Piece>();
                if (piece != null)
                {
                    piece.SetCreator(Player.m_localPlayer.GetPlayerID(), default(PlatformUserID));
                }

                WearNTear structure = instance.GetComponent<WearNTear>();
                if (structure != null)
                {
                    // All of this runs only when the view is valid. A piece whose view is not
                    // valid stays in the world without the cradle marker, and undocking never
                    // removes it.
                    structure.OnPlaced();
                }
            }
        }

        /// <summary>
        /// Collects pieces within 12 m of the ship whose name, with the clone suffix removed,
        /// equals a currently configured prefab name and whose ZDO has the cradle marker. If the
        /// prefab settings change between docking and undocking, the old cradle stays in place. The
        /// same happens to any piece whose ownership cannot be gained.
        /// </summary>
        private static void DemolishCradleSubstructures(Ship ship)
        {
            int layerMask = LayerMask.GetMask("piece");
            Collider[] nearby = Physics.OverlapSphere(ship.transform.position, 12.0f, layerMask);

            foreach (var col in nearby)
            {
                Piece piece = col.gameObject.GetComponentInParent<Piece>();
                if (piece == null) continue;

                string pieceName = piece.gameObject.name.Replace("(Clone)", "").Trim();
                if (pieceName == Configuration.VerticalPostPrefab.Value || pieceName == Configuration.AngledBracePrefab.Value)
                {
                    ZNetView pNview = piece.gameObject.GetComponent<ZNetView>();
                    if (pNview != null && pNview.IsValid() && pNview.GetZDO().GetInt(ZdoKeyCradle, 0) == 1)
                    {
                        if (!pNview.IsOwner()) pNview.ClaimOwnership();
                        if (pNview.IsOwner()) ZNetScene.instance.Destroy(piece.gameObject);
                    }
                }
            }
        }
    }
}
