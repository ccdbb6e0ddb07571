// Stand-in for the game's own classes that the plugin patches and calls, and its "MushroomZombie" prefab.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;

public class Character : MonoBehaviour
{
    public class Refs { public CharacterAfflictions afflictions; }

    public bool IsLocal;
    public readonly Refs refs;
    public Vector3 Center => transform.position;

    public Character() => refs = new Refs { afflictions = new CharacterAfflictions(this) };

    private void Start() { }
}

public class CharacterAfflictions
{
    public enum STATUSTYPE { Spores }

    public readonly float[] currentStatuses = new float[1];
    private readonly Character character;

    public CharacterAfflictions(Character character) => this.character = character;

    public void AddStatus(STATUSTYPE type, float amount, bool fromRPC, bool playEffects, bool notify, bool ignoreCap, bool silent) =>
        currentStatuses[(int)type] += amount;

    public void Apply(Peak.Afflictions.Affliction_ZombieBite bite)
    {
        bite.character = character;
        bite.OnApplied();
    }
}

namespace Peak.Afflictions
{
    public class Affliction_ZombieBite
    {
        public Character character;
        public void OnApplied() { }
    }
}

public class MushroomZombie : MonoBehaviour
{
    public float initialWakeUpTime = 3f;
    public bool awake;
    private float timeSpentWakingUp;

    private void Awake() { }

    private void Update()
    {
        if (!awake) DoWakingUp();
    }

    private void DoWakingUp()
    {
        timeSpentWakingUp += Time.deltaTime;
        awake = timeSpentWakingUp >= initialWakeUpTime;
    }

    public void RPC_SpawnSkelly() => new GameObject("Skeleton").transform.position = transform.position;

    [ModuleInitializer]
    internal static void MakePrefabKnown() => PhotonNetwork.prefabs["MushroomZombie"] = () =>
    {
        var zombie = new GameObject("MushroomZombie");
        zombie.AddComponent<PhotonView>();
        zombie.AddComponent<NavMeshAgent>().speed = 2f;
        zombie.AddComponent<MushroomZombie>();
        return zombie;
    };
}

public class Campfire : MonoBehaviour { }
