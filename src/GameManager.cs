/*
 * Spawns one robot at startup. On the R key it destroys that robot, spawns a fresh one, and resets
 * the placed prefabs, the bar and the observation positions. The getters hand the referenced
 * managers to other components.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    [Header("Robot Prefab")]
    [SerializeField] private GameObject robotPrefab; 

    [Header("Spawn Settings")]
    [SerializeField] private Vector3 spawnPosition = Vector3.zero; 
    [SerializeField] private Quaternion spawnRotation = Quaternion.identity; 


    private GameObject currentRobot; 

    [Header("Prefab Placer")]
    [Tooltip("Reference to the PrefabPlacer component for resetting prefabs")]
    [SerializeField] private PrefabPlacer prefabPlacer;
    
    [Header("Bara Manager")]
    [SerializeField] private BaraManager baraManager;
    
    [Header("Observation")]
    [SerializeField] private Observation observation;

    void Start()
    {
        SpawnRobot();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            ReplaceRobot();
            ResetPrefabs();
        }
    }

    private void SpawnRobot()
    {
        // With no prefab assigned nothing spawns and currentRobot is left as it was.
        if (robotPrefab == null)
        {
            return;
        }
        currentRobot = Instantiate(robotPrefab, spawnPosition, spawnRotation);
    }

    private void ReplaceRobot()
    {
        if (currentRobot != null)
        {
            // Destroy takes effect at the end of the frame, so the old robot still exists while
            // the new one is instantiated.
            Destroy(currentRobot);
        }

        SpawnRobot();
    }
    
    private void ResetPrefabs()
    {
        // Each reset is skipped when its reference is unassigned in the inspector.
        if (prefabPlacer != null)
        {
            prefabPlacer.ResetPrefabs();
        }
        
        if (baraManager != null)
        {
            baraManager.ClearBar();
        }
        
        if (observation != null)
        {
            observation.ClearOccupiedPositions();
        }
    }
    
    public PrefabPlacer GetPrefabPlacer()
    {
        return prefabPlacer;
    }
    
    public BaraManager GetBaraManager()
    {
        return baraManager;
    }
    
    public Observation GetObservation()
    {
        return observation;
    }
}
