using System.Linq;
using System.Reflection;
using HarmonyLib;
using MoreZombies;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-ins keep one scene, room and clock: these tests run one after another, each in a fresh scene.
public class PluginTests
{
    /// <summary>
    /// Frame is a power of two, so frame sums stay exact and Run(30f) is exactly 240 frames.
    /// </summary>
    private const float Frame = 0.125f;
    private readonly Character player;

    // The loader adds the plugin once per process.
    static PluginTests() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    public PluginTests()
    {
        SceneManager.LoadScene("Level_1");
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = true;
        PhotonNetwork.OfflineMode = false;
        Physics.groundHeight = 0f;
        player = AddCharacter();
    }

    private static Character AddCharacter(bool isLocal = true)
    {
        var character = new GameObject("Player").AddComponent<Character>();
        character.IsLocal = isLocal;
        return character;
    }

    /// <summary>
    /// Whole frames are run until seconds is reached, so other lengths round up: Run(30.2f) takes
    /// 242 frames.
    /// </summary>
    private static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += Frame) Time.Step(Frame);
    }

    private static T[] All<T>() => Object.FindObjectsByType<T>(FindObjectsSortMode.None);

    private static Transform[] Skeletons => All<Transform>().Where(t => t.gameObject.name == "Skeleton").ToArray();

    private static MushroomZombie Instantiate() =>
        PhotonNetwork.Instantiate("MushroomZombie", default, default, 0, null).GetComponent<MushroomZombie>();

    [Fact]
    public void Load_AppliesEachOfTheFourPatchesOnce()
    {
        var patched = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).ToArray();
        Assert.Equal(4, patched.Length);
        // Each patched method must carry exactly one prefix or postfix in total, owned by this
        // Harmony id.
        Assert.All(patched, p => Assert.Equal("com.yourname.morezombies", Assert.Single(p.Prefixes.Concat(p.Postfixes)).owner));
    }

    [Fact]
    public void Spawner_GoesOnceToTheMastersLocalCharacter()
    {
        Run(0.25f);
        Assert.NotNull(player.GetComponent<CustomZombieSpawner>());
        // The first frame already ran Character.Start, so a second Start must add no second
        // spawner.
        typeof(Character).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(player, null);
        Assert.Single(All<CustomZombieSpawner>());
    }

    [Fact]
    public void Spawner_SkipsOtherCharactersAndClientsThatAreNotMaster()
    {
        AddCharacter(isLocal: false);
        PhotonNetwork.IsMasterClient = false;
        Run(0.25f);
        Assert.Empty(All<CustomZombieSpawner>());
        PhotonNetwork.IsMasterClient = true;
        // The player's Start already ran, so this Run only starts the new non-local character.
        AddCharacter(isLocal: false);
        Run(0.25f);
        Assert.Empty(All<CustomZombieSpawner>());
    }

    [Fact]
    public void Speed_IsOneAndAQuarterTimesThePrefabs() =>
        Assert.Equal(2.5f, Instantiate().GetComponent<NavMeshAgent>().speed);

    [Fact]
    public void Bite_AddsHalfASporeToTheLocalCharacterOnly()
    {
        var other = AddCharacter(isLocal: false);
        player.refs.afflictions.Apply(new Peak.Afflictions.Affliction_ZombieBite());
        other.refs.afflictions.Apply(new Peak.Afflictions.Affliction_ZombieBite());
        Assert.Equal(0.5f, player.refs.afflictions.currentStatuses[(int)CharacterAfflictions.STATUSTYPE.Spores]);
        Assert.Equal(0f, other.refs.afflictions.currentStatuses[(int)CharacterAfflictions.STATUSTYPE.Spores]);
    }

    [Fact]
    public void WakeUp_IsAtOnce()
    {
        var zombie = Instantiate();
        // The prefab's wake-up takes 3 s and two frames add only 0.25 s, so the zombie is awake
        // only if its wake-up is cut short.
        Run(0.25f);
        Assert.True(zombie.awake);
    }

    [Fact]
    public void Spawning_PutsAZombieOnTheRingFacingThePlayerEveryThirtySeconds()
    {
        // The 240 frames end at 30 s with no zombie, and the 241st frame, at 30.125 s, must bring
        // one.
        Run(30f);
        Assert.Empty(All<MushroomZombie>());
        Run(Frame);
        var zombie = Assert.Single(All<MushroomZombie>());
        Vector3 place = zombie.transform.position;
        Assert.InRange(Vector3.Distance(place, player.Center), 12f, 18f);
        Assert.Equal(0f, place.y);
        // Forward must match the unit vector from the zombie to the player to four decimal places.
        Assert.Equal(0f, Vector3.Distance(zombie.transform.forward, (player.Center - place) * (1f / Vector3.Distance(player.Center, place))), 4);
        Assert.NotNull(zombie.GetComponent<ZombieSkeletonTimer>());
        Run(30f);
        Assert.Equal(2, All<MushroomZombie>().Length);
    }

    [Fact]
    public void Spawning_FallsBackToFiveMetresInFrontWithNoGround()
    {
        PhotonNetwork.InRoom = false;
        PhotonNetwork.OfflineMode = true;
        Physics.groundHeight = null;
        player.transform.forward = new Vector3(1f, 0f, 0f);
        Run(30.5f);
        Assert.Equal("(5.0, 2.0, 0.0)", Assert.Single(All<MushroomZombie>()).transform.position.ToString());
    }

    [Fact]
    public void Spawning_StopsOutsideARoomInMenusAndNearCampfires()
    {
        // OfflineMode is still false from the constructor, so no room means no spawning.
        PhotonNetwork.InRoom = false;
        Run(30.5f);
        Assert.Empty(All<MushroomZombie>());
        PhotonNetwork.InRoom = true;
        new GameObject("Campfire").AddComponent<Campfire>();
        Run(30.5f);
        Assert.Empty(All<MushroomZombie>());
        foreach (string scene in new[] { "Airport", "LOBBY", "MainMenu" })
        {
            // Loading clears the player too, so each scene gets a new local character.
            SceneManager.LoadScene(scene);
            AddCharacter();
            Run(30.5f);
            Assert.Empty(All<MushroomZombie>());
        }
    }

    [Fact]
    public void Lifetime_EndsInASkeletonAfterTwoMinutes()
    {
        // This ends one frame after the spawn at 30.125 s.
        Run(30.25f);
        var zombie = Assert.Single(All<MushroomZombie>());
        // Zombies keep spawning every 30 s meanwhile, so the checks follow this one zombie.
        Run(120f - Frame);
        Assert.Empty(Skeletons);
        Run(Frame);
        // Positions are compared as F1 strings, so they need match only to one decimal.
        Assert.Equal(zombie.transform.position.ToString(), Assert.Single(Skeletons).position.ToString());
        Run(Frame);
        Assert.Contains(zombie, All<MushroomZombie>());
        Run(Frame);
        Assert.DoesNotContain(zombie, All<MushroomZombie>());
    }

    [Fact]
    public void Lifetime_EndsWithinASecondNearACampfireOnce()
    {
        Run(30.5f);
        var zombie = Assert.Single(All<MushroomZombie>());
        // Leaving the room also stops new spawns, so the later 120 s run should leave no zombie.
        PhotonNetwork.InRoom = false;
        // A campfire 29 m away already counts as near.
        new GameObject("Campfire").AddComponent<Campfire>().transform.position = zombie.transform.position + new Vector3(29f, 0f, 0f);
        Run(1f);
        Assert.Single(Skeletons);
        Run(120f);
        Assert.Empty(All<MushroomZombie>());
        // Ending early must not leave a second skeleton at the two-minute mark.
        Assert.Single(Skeletons);
    }

    [Fact]
    public void Lifetime_DestroysAZombieWithNoPhotonViewAtOnce()
    {
        Run(30.5f);
        var zombie = Assert.Single(All<MushroomZombie>());
        Object.Destroy(zombie.GetComponent<PhotonView>());
        new GameObject("Campfire").AddComponent<Campfire>().transform.position = zombie.transform.position;
        Run(1f);
        Assert.Empty(All<MushroomZombie>());
        Assert.Empty(Skeletons);
    }
}
