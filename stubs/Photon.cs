// Stand-in for Photon PUN on one machine: room settings, instantiation of the game's known prefabs,
// destroy, and RPCs that run on this machine's copy of the object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All }

    public static class PhotonNetwork
    {
        public static bool IsMasterClient, InRoom, OfflineMode;
        internal static readonly Dictionary<string, Func<GameObject>> prefabs = new();

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
        {
            GameObject made = prefabs[prefabName]();
            made.transform.position = position;
            made.transform.forward = rotation.forward;
            return made;
        }

        public static void Destroy(GameObject target) => UnityEngine.Object.Destroy(target);
    }

    public class PhotonView : MonoBehaviour
    {
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (Component c in gameObject.components.ToArray())
                c.GetType().GetMethod(methodName, MonoBehaviour.AnyInstance)?.Invoke(c, parameters);
        }
    }
}
