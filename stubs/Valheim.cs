// Stand-in for the game Valheim and Splatform: ships, network objects, wards, pieces and the sea at 30 m.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Splatform
{
    public struct PlatformUserID { }
}

public enum LiquidType { All }

public class Ship : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        Rigidbody body = gameObject.GetComponent<Rigidbody>();
        if (body == null || body.isKinematic) return;
        Vector3 position = transform.position;
        position.y = Floating.GetLiquidLevel(position, 1f, LiquidType.All);
        transform.position = position;
    }
}

public static class Floating
{
    /// <summary>
    /// Returns 30 for every point and wave factor here, where the game samples the actual water
    /// surface.
    /// </summary>
    public static float GetLiquidLevel(Vector3 p, float waveFactor, LiquidType type) => 30f;
}

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    public long m_owner;
    public Vector3 m_position;

    public int GetInt(string name, int defaultValue) => m_values.TryGetValue(name, out object v) ? (int)v : defaultValue;
    public Vector3 GetVec3(string name, Vector3 defaultValue) => m_values.TryGetValue(name, out object v) ? (Vector3)v : defaultValue;
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, Vector3 value) => m_values[name] = value;
    public void SetPosition(Vector3 position) => m_position = position;
    public void SetOwner(long uid) => m_owner = uid;
}

public class ZNet
{
    /// <summary>
    /// Fixed at 1 here, so every ZNetView created in this scene is owned locally.
    /// </summary>
    public static long GetUID() => 1;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake() => m_zdo = new ZDO { m_owner = ZNet.GetUID() };

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo.m_owner == ZNet.GetUID();
    public void ClaimOwnership() => m_zdo.SetOwner(ZNet.GetUID());
    public ZDO GetZDO() => m_zdo;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
    public void Destroy(GameObject go) => Object.Destroy(go);
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public long m_playerID;
    public string m_lastMessage;

    public long GetPlayerID() => m_playerID;

    public void Message(MessageHud.MessageType type, string msg)
    {
        m_lastMessage = msg;
        System.Console.WriteLine($"[{type}] {msg}");
    }
}

public class MessageHud
{
    public enum MessageType { Center }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    private void Awake() => instance = this;
}

public class PrivateArea : MonoBehaviour
{
    public float m_radius;
    public List<long> m_permitted = new List<long>();

    public static bool CheckAccess(Vector3 point, float radius, bool flash) =>
        Object.FindObjectsOfType<PrivateArea>().All(area =>
            (area.transform.position - point).magnitude > area.m_radius + radius || area.m_permitted.Contains(Player.m_localPlayer.GetPlayerID()));
}

public class Piece : MonoBehaviour
{
    public long m_creator;
    public void SetCreator(long uid, Splatform.PlatformUserID platformUser) => m_creator = uid;
}

public class WearNTear : MonoBehaviour
{
    public void OnPlaced() { }
}

public class Chat
{
    public static Chat instance;
    public bool m_hasFocus;
    public bool HasFocus() => m_hasFocus;
}

public class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}
