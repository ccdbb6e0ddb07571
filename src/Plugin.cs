/*
 * Loads as a BepInEx plugin that applies Harmony patches to the game and adds a periodic zombie
 * spawner. When the master client's own character starts, a spawner component is attached to it.
 * Every 30 seconds, outside scenes whose names contain airport, lobby or menu, the spawner places
 * a networked MushroomZombie 12 to 18 units from the player unless a campfire is within 30 units
 * of that point. Each spawned zombie gets a timer that, on the master client, turns it into a
 * skeleton after 120 seconds or as soon as it comes within 30 units of a campfire, then destroys
 * it over the network. Other patches speed zombies up, add spores on a bite and skip the wake-up
 * delay.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace MoreZombies
{
    [BepInPlugin("com.yourname.morezombies", "More Zombies Hell", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource Logger;

        private void Awake()
        {
            // Copies the inherited logger into the static field so the patch classes can log
            // without a plugin instance.
            Logger = base.Logger;
            Logger.LogInfo("[MoreZombies] Mod đang khởi động! Chuẩn bị giải phóng thảm họa nấm...");
            
            // Khởi động Harmony để vá game gốc
            Harmony harmony = new Harmony("com.yourname.morezombies");
            // PatchAll scans this assembly for classes marked with HarmonyPatch, so the nested
            // patch classes below are applied here without being registered one by one.
            harmony.PatchAll();
            
            Logger.LogInfo("[MoreZombies] Đã cấy ghép mã độc Harmony thành công!");
        }
    }

    // NHÓM CÁC BẢN VÁ HARMONY
    public class ZombieHellPatches
    {
        // Bản vá 1: Tự động thêm Spawner cho nhân vật khi vào game
        [HarmonyPatch(typeof(Character), "Start")]
        public static class Inject_Custom_Spawner_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(Character __instance)
            {
                // Limits the spawner to the master client's own character, so only one client
                // spawns zombies, and each spawn is a networked instantiate that the other clients
                // see.
                if (__instance.IsLocal && Photon.Pun.PhotonNetwork.IsMasterClient)
                {
                    // Stops a second spawner being added if Start runs again on the same object,
                    // which would double the spawn rate.
                    if (__instance.gameObject.GetComponent<CustomZombieSpawner>() == null)
                    {
                        __instance.gameObject.AddComponent<CustomZombieSpawner>();
                    }
                }
            }
        }

        // Bản vá 2: Tăng tốc độ di chuyển vĩnh viễn cho Zombie
        [HarmonyPatch(typeof(MushroomZombie), "Awake")]
        public static class Zombie_Speed_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(MushroomZombie __instance)
            {
                var agent = __instance.GetComponent<UnityEngine.AI.NavMeshAgent>();
                // Multiplies whatever speed Awake left on the agent, so 3.0 becomes 3.75; a zombie
                // without a NavMeshAgent is left unchanged.
                if (agent != null) agent.speed *= 1.25f;
            }
        }

        // Bản vá 3: Bị Zombie cắn là dính thêm bào tử
        [HarmonyPatch(typeof(Peak.Afflictions.Affliction_ZombieBite), "OnApplied")]
        public static class Zombie_Bite_Nuke_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(Character ___character)
            {
                // ___character is Harmony's injection of the affliction's private character field;
                // the check applies the extra spores only on the bitten player's own client.
                if (___character != null && ___character.IsLocal)
                {
                    // Ép buộc thêm 0.5 trạng thái Bào tử
                    ___character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Spores, 0.5f, false, true, true, false, false);
                }
            }
        }

        // Bản vá 4: Zombie tỉnh dậy tức thì
        [HarmonyPatch(typeof(MushroomZombie), "DoWakingUp")]
        public static class Zombie_Instant_WakeUp_Patch
        {
            [HarmonyPrefix]
            public static void Prefix(MushroomZombie __instance, ref float ___timeSpentWakingUp)
            {
                // As a prefix this runs before every DoWakingUp call, zeroing the initial delay
                // and setting the elapsed waking time to 999 seconds.
                __instance.initialWakeUpTime = 0f;
                ___timeSpentWakingUp = 999f;
            }
        }
    }

    // CONTROLLER: BỘ ĐẺ ZOMBIE
    public class CustomZombieSpawner : MonoBehaviour
    {
        /// <summary>
        /// Seconds between spawn attempts; a blocked attempt still resets the timer, so the next
        /// try comes a full interval later.
        /// </summary>
        private float spawnInterval = 30f;
        private float timer = 0f;

        void Update()
        {
            // Skips counting while not in a room unless offline mode is on, so the timer does not
            // build up in menus.
            if (!Photon.Pun.PhotonNetwork.InRoom && !Photon.Pun.PhotonNetwork.OfflineMode) return;
            
            string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLower();
            // The scene name is lower-cased first, so these matches ignore case.
            if (scene.Contains("airport") || scene.Contains("lobby") || scene.Contains("menu")) return;

            timer += Time.deltaTime;
            if (timer >= spawnInterval)
            {
                // Resetting to zero rather than subtracting the interval drops any time past 30
                // seconds.
                timer = 0f;
                SpawnZombieAroundPlayer();
            }
        }

        void SpawnZombieAroundPlayer()
        {
            Character p = GetComponent<Character>();
            if (p == null) return;

            // Picks a point on a ring around the player; for example, a distance of 15 at an angle
            // of 90 degrees gives the offset (0, 0, 15).
            float randomDist = UnityEngine.Random.Range(12f, 18f);
            float randomAngle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;

            float offsetX = Mathf.Cos(randomAngle) * randomDist;
            float offsetZ = Mathf.Sin(randomAngle) * randomDist;

            Vector3 spawnPos = p.Center + new Vector3(offsetX, 0f, offsetZ);
            // Lifting the point 20 units and casting 50 units down finds ground from 20 above to
            // 30 below the player's centre height.
            spawnPos.y += 20f; 
            
            RaycastHit hit;
            if (Physics.Raycast(spawnPos, Vector3.down, out hit, 50f))
            {
                spawnPos = hit.point;
            }
            else
            {
                // When no ground is hit, falls back to 5 units in front of the player and 2 units
                // up.
                spawnPos = p.Center + (p.transform.forward * 5f);
                spawnPos.y += 2f;
            }

            Campfire[] campfires = FindObjectsByType<Campfire>(FindObjectsSortMode.None);
            foreach (var cf in campfires)
            {
                // Distance is measured from the final spawn point, not from the player, so a
                // player near a fire can still get a zombie if the chosen point is more than 30
                // units from it.
                if (cf != null && Vector3.Distance(spawnPos, cf.transform.position) <= 30f) 
                {
                    Debug.Log("[ZombieHell] Đã chặn đẻ Zombie vì nằm trong khu vực 30m của Lửa Trại!");
                    return;
                }
            }

            Vector3 dirToMe = p.Center - spawnPos;
            // Flattening the direction keeps the zombie upright while it faces the player.
            dirToMe.y = 0f;
            Quaternion spawnRot = Quaternion.LookRotation(dirToMe);

            try
            {
                // PhotonNetwork.Instantiate creates the prefab named MushroomZombie on all
                // clients, with group 0 and no instantiation data.
                GameObject zombieObj = Photon.Pun.PhotonNetwork.Instantiate(
                    "MushroomZombie", 
                    spawnPos, 
                    spawnRot,
                    0, null 
                );

                // The timer is added only to this client's copy, and its Start also checks for the
                // master client.
                if (zombieObj != null)
                {
                    // Gắn TimerComponent (vòng đời và radar lửa trại)
                    zombieObj.AddComponent<ZombieSkeletonTimer>();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[ZombieHell] Lỗi khi spawn Zombie: " + e.Message);
            }
        }
    }

    // VÒNG ĐỜI 120S + RADAR LỬA TRẠI
    public class ZombieSkeletonTimer : MonoBehaviour
    {
        /// <summary>
        /// Set once the skeleton change begins; it ends the radar loop and lets TriggerSkeleton run
        /// at most once, since both coroutines can call it.
        /// </summary>
        private bool isReverting = false;

        void Start()
        {
            // Only the master client runs the lifetime and the radar, since it is the one that
            // issues the network destroy.
            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(RevertToSkeleton(120f));
                StartCoroutine(CampfireRadar());
            }
        }

        private System.Collections.IEnumerator CampfireRadar()
        {
            while (!isReverting)
            {
                // Waiting first means the campfire check starts one second after spawn and then
                // repeats every second.
                yield return new WaitForSeconds(1f); 

                Campfire[] allCampfires = FindObjectsByType<Campfire>(FindObjectsSortMode.None);
                for (int i = 0; i < allCampfires.Length; i++)
                {
                    Campfire cf = allCampfires[i];
                    if (cf != null)
                    {
                        if (Vector3.Distance(transform.position, cf.transform.position) <= 30f)
                        {
                            Debug.Log("[ZombieHell] Zombie bước vào vùng Lửa Trại 30m! Hóa xương lập tức.");
                            TriggerSkeleton();
                            yield break; 
                        }
                    }
                }
            }
        }

        private System.Collections.IEnumerator RevertToSkeleton(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            TriggerSkeleton();
        }

        private void TriggerSkeleton()
        {
            if (isReverting) return;
            isReverting = true;

            MushroomZombie mZombie = GetComponent<MushroomZombie>();
            // If there is no MushroomZombie component, no RPC is sent and no destroy is requested.
            if (mZombie != null)
            {
                Photon.Pun.PhotonView pv = mZombie.GetComponent<Photon.Pun.PhotonView>();
                if (pv != null)
                {
                    // Asks every client to run the skeleton RPC on the zombie, then waits briefly
                    // before destroying it.
                    pv.RPC("RPC_SpawnSkelly", Photon.Pun.RpcTarget.All); 
                    StartCoroutine(DestroyZombie());
                }
                else
                {
                    // Without a PhotonView no RPC can be sent, so the destroy is requested
                    // straight away.
                    Photon.Pun.PhotonNetwork.Destroy(gameObject);
                }
            }
        }

        private System.Collections.IEnumerator DestroyZombie()
        {
            yield return new UnityEngine.WaitForSeconds(0.2f);
            // Re-checks the object before the network destroy.
            if (gameObject != null)
            {
                Photon.Pun.PhotonNetwork.Destroy(gameObject);
            }
        }
    }
}
