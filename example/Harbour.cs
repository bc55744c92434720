/*
 * Builds a small scene for the dry-dock plugin: a network scene holding two cradle templates, a
 * local player, a camera 1 m above the 30 m sea, and three ships, the last of them inside a ward
 * that refuses the player. Aim turns that camera toward a point, and callers aim before a key
 * press to choose the ship that is targeted.
 */
using UnityEngine;
using static System.MathF;

namespace Example
{
    public static class Harbour
    {
        public static readonly Vector3 Camera = new Vector3(0f, 31f, 0f);

        public static Ship[] Build()
        {
            new GameObject("_NetScene").AddComponent<ZNetScene>();
            ZNetScene.instance.m_prefabs.Add(Prefab("wood_pole2", new Vector3(0.2f, 4f, 0.2f)));
            ZNetScene.instance.m_prefabs.Add(Prefab("wood_beam2_26", new Vector3(2f, 0.2f, 0.2f)));

            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            new GameObject("Main Camera").AddComponent<GameCamera>().transform.position = Camera;

            Ship raft = Ship("Raft", new Vector3(0f, 30f, 25f), 0f, new Vector3(2f, 1f, 3f));
            // The ward is centred on the raft with radius 8 and permits only ID 7, so it refuses
            // the local player, whose ID stays 0.
            PrivateArea ward = new GameObject("guard_stone").AddComponent<PrivateArea>();
            ward.transform.position = raft.transform.position;
            ward.m_radius = 8f;
            ward.m_permitted.Add(7);

            // Callers index this array as Karve 0, Longship 1 and raft 2.
            return new[] {
                Ship("Karve", new Vector3(-14f, 30f, 12f), 0f, new Vector3(4f, 3f, 12f)),
                Ship("Longship", new Vector3(14f, 30f, 18f), 20f, new Vector3(6f, 4f, 20f)),
                raft };
        }

        public static void Aim(Vector3 target)
        {
            // Pitch is negated because a positive Euler x tilts the forward axis down. For a
            // target of (14, 30, 18), d = (14, -1, 18), so pitch is about 2.5 degrees and yaw is
            // atan2(14, 18), about 37.9 degrees.
            Vector3 d = target - Camera;
            GameCamera.instance.transform.rotation = Quaternion.Euler(
                -Asin(d.y / d.magnitude) * 180f / PI, Atan2(d.x, d.z) * 180f / PI, 0f);
        }

        private static Ship Ship(string name, Vector3 position, float heading, Vector3 hull)
        {
            GameObject go = new GameObject(name) { layer = LayerMask.NameToLayer("vehicle") };
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(0f, heading, 0f);
            go.AddComponent<Collider>().size = hull;
            go.AddComponent<Rigidbody>();
            go.AddComponent<ZNetView>();
            return go.AddComponent<Ship>();
        }

        private static GameObject Prefab(string name, Vector3 size)
        {
            // Passing inWorld false keeps templates out of the world list, so FindObjectsOfType,
            // raycasts and overlaps find only placed copies.
            GameObject go = new GameObject(name, inWorld: false) { layer = LayerMask.NameToLayer("piece") };
            go.AddComponent<Piece>();
            go.AddComponent<ZNetView>();
            go.AddComponent<WearNTear>();
            go.AddComponent<Collider>().size = size;
            return go;
        }
    }
}
