/*
 * Spawns prefabs at Start: first each entry of prefabPositions at its fixed pose, then, for each
 * preset, count instances at random spots on the XZ rectangle at origin.y with a random yaw. A
 * random spot is rejected when its box would intersect an earlier random one. Every instance is
 * tracked so ResetPrefabs can destroy them, along with any Sample-tagged object, and run both
 * placements again.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;

public class PrefabPlacer : MonoBehaviour
{
    private const string SAMPLE_TAG = "Sample";

    [System.Serializable]
    public class PrefabPosition
    {
        public GameObject prefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    [System.Serializable]
    public class PrefabPreset
    {
        public GameObject prefab; 
        public int count;          
        /// <summary>
        /// Full size of the box used for overlap checks, centered at the spawn point; the box does
        /// not turn with the random yaw.
        /// </summary>
        public Vector3 prefabSize; 
    }

    [System.Serializable]
    public class RectangleArea
    {
        public Vector3 origin = Vector3.zero;
        public Vector3 size = new Vector3(10, 0, 10);
    }

    [Header("Plasare în locații prestabilite")]
    [Tooltip("Lista de prefab-uri și pozițiile unde vor fi plasate")]
    public List<PrefabPosition> prefabPositions = new List<PrefabPosition>();

    [Header("Plasare aleatorie în dreptunghi")]
    [Tooltip("Zona în care se vor plasa prefab-urile aleatorii")]
    public RectangleArea placementArea = new RectangleArea();

    [Tooltip("Lista de preseturi pentru prefab-uri și numărul de instanțe")]
    public List<PrefabPreset> prefabPresets = new List<PrefabPreset>();

    [System.NonSerialized]
    [HideInInspector]
    private List<GameObject> instantiatedPrefabs = new List<GameObject>();

    void Start()
    {
        PlacePresetPrefabs();
        PlaceRandomPrefabs();
    }

    void PlacePresetPrefabs()
    {
        foreach (var prefabPos in prefabPositions)
        {
            if (prefabPos.prefab != null)
            {
                GameObject instance = Instantiate(prefabPos.prefab, prefabPos.position, prefabPos.rotation);
                instantiatedPrefabs.Add(instance);
            }
        }
    }

    void PlaceRandomPrefabs()
    {
        // Holds boxes from random placements only, across all presets; instances from
        // prefabPositions are not in it, so random instances can overlap them.
        List<Bounds> placedBounds = new List<Bounds>();

        foreach (var preset in prefabPresets)
        {
            if (preset.prefab == null)
                continue;
            for (int i = 0; i < preset.count; i++)
            {
                bool placed = false;
                int attempts = 0;
                // Each instance gets up to 100 tries; if all of them hit earlier boxes the
                // instance is skipped, so fewer than count may appear.
                int maxAttemptsPerPrefab = 100;

                while (!placed && attempts < maxAttemptsPerPrefab)
                {
                    // Random.Range with floats includes both ends, so spots span origin to origin
                    // + size on X and Z; size.y is not used.
                    float randomX = Random.Range(placementArea.origin.x, placementArea.origin.x + placementArea.size.x);
                    float randomZ = Random.Range(placementArea.origin.z, placementArea.origin.z + placementArea.size.z);

                    Vector3 position = new Vector3(randomX, placementArea.origin.y, randomZ);
                    Quaternion rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);

                    Bounds newBounds = new Bounds(position, preset.prefabSize);

                    bool overlapping = false;
                    foreach (Bounds existingBounds in placedBounds)
                    {
                        if (newBounds.Intersects(existingBounds))
                        {
                            overlapping = true;
                            break;
                        }
                    }

                    if (!overlapping)
                    {
                        GameObject instance = Instantiate(preset.prefab, position, rotation);
                        instantiatedPrefabs.Add(instance);
                        placedBounds.Add(newBounds);
                        placed = true;
                    }

                    attempts++;
                }
            }
        }
    }

    public void ResetPrefabs()
    {
        foreach (GameObject prefab in instantiatedPrefabs)
        {
            if (prefab != null)
                Destroy(prefab);
        }
        instantiatedPrefabs.Clear();

        // Also removes Sample-tagged objects that were not created here. Destroy takes effect
        // after the current frame's update, so the new instances are placed while the old ones
        // still exist.
        GameObject[] remaining = GameObject.FindGameObjectsWithTag(SAMPLE_TAG);
        foreach (GameObject obj in remaining)
        {
            Destroy(obj);
        }

        PlacePresetPrefabs();
        PlaceRandomPrefabs();
    }
}
