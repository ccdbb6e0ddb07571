// The host's part: the loader adds the plugin once, then the game plays an offline level as master.
using System;
using MoreZombies;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// Loading a level empties the scene, so it comes first and the plugin's object made next survives.
SceneManager.LoadScene("Level_1");
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// With OfflineMode on, spawning runs even though no room was joined.
PhotonNetwork.OfflineMode = PhotonNetwork.IsMasterClient = true;
new GameObject("Campfire").AddComponent<Campfire>().transform.position = new Vector3(60f, 0f, 0f);
Character player = new GameObject("Player").AddComponent<Character>();
player.IsLocal = true;

// The loop runs 644 frames of 0.25 s, or 161 s. It prints on frames 4, 44, …, 644, at t = 1, 11,
// …, 161 s.
for (int frame = 1; frame <= 644; frame++)
{
    Time.Step(0.25f);
    if (frame % 40 != 4) continue;
    Console.WriteLine($"t = {frame / 4} s");
    foreach (var zombie in Object.FindObjectsByType<MushroomZombie>(FindObjectsSortMode.None))
        Console.WriteLine($"  zombie at {zombie.transform.position}, {Vector3.Distance(zombie.transform.position, player.Center):F1} m away, speed {zombie.GetComponent<NavMeshAgent>().speed}, awake: {zombie.awake}");
    foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
        if (t.gameObject.name == "Skeleton") Console.WriteLine($"  skeleton at {t.position}");
}

// The bite is applied after the loop, to the local player.
player.refs.afflictions.Apply(new Peak.Afflictions.Affliction_ZombieBite());
Console.WriteLine($"Spores after one zombie bite: {player.refs.afflictions.currentStatuses[(int)CharacterAfflictions.STATUSTYPE.Spores]}");
