/* Stand-in for the game's single-item spawner: on the master client it spawns its item over the
   network once, at its own place. */
using Photon.Pun;
using UnityEngine;

public class SingleItemSpawner : MonoBehaviour
{
    public GameObject prefab;
    public int playersInRoomRequirement;
    public int belowAscentRequirement;
    // What it spawned, for the host to see.
    public GameObject spawned;

    private void Start()
    {
        if (!PhotonNetwork.IsMasterClient || prefab == null) return;
        spawned = PhotonNetwork.Instantiate("0_Items/" + prefab.name, transform.position, transform.rotation);
    }
}
