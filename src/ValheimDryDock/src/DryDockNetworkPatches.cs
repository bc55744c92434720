/*
 * Skips the game's fixed-step ship update for any ship whose ZDO carries the docked flag. The
 * ship's own physics step therefore does not run while it sits on its cradle.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimDryDock
{
    [HarmonyPatch]
    public static class DryDockNetworkPatches
    {
        [HarmonyPatch(typeof(Ship), nameof(Ship.CustomFixedUpdate))]
        [HarmonyPrefix]
        public static bool PrefixShipPhysicsUpdate(Ship __instance, float fixedDeltaTime)
        {
            if (__instance == null) return true;

            ZNetView nview = __instance.gameObject.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid())
            {
                if (nview.GetZDO().GetInt(DryDockController.ZdoKeyDocked, 0) == 1)
                {
                    Rigidbody body = __instance.gameObject.GetComponent<Rigidbody>();
                    // This re-applies the freeze on every instance that sees the flag, not only on
                    // the peer that docked the ship.
                    if (body != null && !body.isKinematic)
                    {
                        body.linearVelocity = Vector3.zero;
                        body.angularVelocity = Vector3.zero;
                        body.isKinematic = true;
                    }
                    return false;
                }
            }
            return true;
        }
    }
}
