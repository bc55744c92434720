/*
 * Runs the plugin interactively on the sample harbour. Each input line either aims the camera
 * ("aim x y z") or presses every word that names a key. It then ticks the plugin's Update and one
 * physics step per ship, and prints positions, docked flags and the cradle piece count.
 */
using Example;
using UnityEngine;
using ValheimDryDock;

Ship[] ships = Harbour.Build();
GameObject bepInEx = new GameObject("BepInEx_Manager");
bepInEx.AddComponent<Plugin>();

PrintWorld();

string line;
while ((line = System.Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 4 && words[0] == "aim")
        Harbour.Aim(new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3])));
    else
        foreach (string word in words)
            if (System.Enum.TryParse(word, true, out KeyCode key)) Input.KeysDownThisFrame.Add(key);

    bepInEx.SendMessage("Update");
    foreach (Ship ship in ships) ship.CustomFixedUpdate(0.02f);
    // Clearing the set here makes every press last exactly one tick.
    Input.KeysDownThisFrame.Clear();
    PrintWorld();
}

Object.Destroy(bepInEx);

void PrintWorld()
{
    foreach (Ship ship in ships)
        System.Console.WriteLine($"{ship.gameObject.name} at {ship.transform.position}, docked {ship.gameObject.GetComponent<ZNetView>().GetZDO().GetInt("DryDock_IsDocked", 0)}, kinematic {ship.gameObject.GetComponent<Rigidbody>().isKinematic}");
    System.Console.WriteLine($"Cradle pieces: {Object.FindObjectsOfType<Piece>().Length}");
}
