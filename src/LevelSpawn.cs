/*
 * Singleton marking the level's spawn; SpawnPlayer instantiates the player prefab at SpawnPoint,
 * in SpawnPoint's dimension, and returns its Player component.
 */
using UnityEngine;

public class LevelSpawn : MonoBehaviour
{
    public Transform SpawnPoint;

    private static LevelSpawn _instance;

    public static LevelSpawn Instance => _instance;

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public Player SpawnPlayer()
    {
        // Spawn the player

        GameObject playerPrefab = Resources.Load<GameObject>("player");

        GameObject playerObject = (GameObject)Object.Instantiate(playerPrefab,
            SpawnPoint.position + new Vector3(0.01f, 0.01f, 0.01f), SpawnPoint.rotation);

        // Drops the (Clone) suffix Unity adds to instantiated objects, so the name matches the
        // prefab.
        playerObject.name = playerPrefab.name;

        DimensionUtils.SetDimension(playerObject, DimensionUtils.GetDimension(SpawnPoint), true);

        // Null if the prefab has no Player component.
        return playerObject.GetComponent<Player>();
    }
}
