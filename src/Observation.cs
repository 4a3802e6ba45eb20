/*
 * Turns sample objects that enter this object's trigger into spawned prefabs, laid out in a row of
 * slots along the z axis. Trigger callbacks collect overlapping colliders into a list. Each frame,
 * if that list is non-empty and holds only Sample-tagged colliders, every sample named Blue(Clone)
 * is unparented, replaced by a prefab in the first free slot and destroyed shortly after. A
 * dictionary maps each filled slot to its prefab. It is pruned every frame of slots whose prefab
 * was destroyed or moved away, so those slots can be reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Observation : MonoBehaviour
{
    /// <summary>
    /// Sets the base slot spacing and the distance under which two positions count as the same
    /// slot.
    /// </summary>
    public float specimenSize = 0.5f;
    public float minZ = -5f;
    public float maxZ = 5f;
    /// <summary>
    /// Number of slots tried before the search gives up.
    /// </summary>
    public int maxSpecimens = 10;
    public Quaternion specimenRotation = Quaternion.identity;

    /// <summary>
    /// Filled by trigger events and emptied after every handling pass, so a collider that stays
    /// inside is not seen again until it re-enters.
    /// </summary>
    [HideInInspector, System.NonSerialized]
    private List<Collider> collidingObjects = new(); // Store colliding objects

    /// <summary>
    /// Keys are the exact slot positions returned by FindAvailablePosition, so pruning removes
    /// entries by those same values.
    /// </summary>
    private Dictionary<Vector3, GameObject> occupiedPositions = new(); // Store coordinates and objects

    [Header("Prefab Settings")]
    public GameObject prefabToSpawn; // Assign the prefab to spawn in the inspector

    private void Update()
    {
        // Handling runs only when every tracked collider is a Sample, so a single other collider
        // blocks the whole frame.
        if (AreOnlySamplesColliding())
        {
            HandleSamples();
        }

        // Check for released positions each frame
        CheckForReleasedPositions();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other != null && !collidingObjects.Contains(other))
        {
            collidingObjects.Add(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other != null && collidingObjects.Contains(other))
        {
            collidingObjects.Remove(other);
        }
    }

    private void HandleSamples()
    {
        foreach (Collider collider in collidingObjects.ToArray()) // Use ToArray to avoid modification during iteration
        {
            if (collider == null) // Clean up destroyed references
            {
                collidingObjects.Remove(collider);
                continue;
            }

            // Other Sample-tagged colliders are skipped here but still dropped from the list by
            // the clear below.
            if (collider.CompareTag("Sample") && collider.name == "Blue(Clone)")
            {
                // Detach the sample from the gripper
                collider.transform.SetParent(null);

                // Find the next available position for the specimen
                Vector3 spawnPosition = FindAvailablePosition();
                // FindAvailablePosition returns Vector3.zero when every slot is taken, so no
                // prefab is spawned then, yet the sample is still destroyed.
                if (spawnPosition != Vector3.zero && prefabToSpawn != null)
                {
                    // Spawn the prefab at the calculated position
                    GameObject spawnedPrefab = Instantiate(prefabToSpawn, spawnPosition, specimenRotation);

                    // Make it a child of the parent GameObject
                    spawnedPrefab.transform.SetParent(this.transform, true);

                    // Track the occupied position and the spawned prefab
                    occupiedPositions[spawnPosition] = spawnedPrefab;
                }

                // Destroy the sample after a delay
                StartCoroutine(DestroyWithDelay(collider.gameObject, 0.1f));
            }
        }

        collidingObjects.Clear(); // Reset after handling samples
    }

    private IEnumerator DestroyWithDelay(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (obj != null)
        {
            Destroy(obj);
        }
    }

    private bool AreOnlySamplesColliding()
    {
        // Drop references to destroyed colliders
        collidingObjects.RemoveAll(obj => obj == null);

        foreach (Collider collider in collidingObjects)
        {
            if (!collider.CompareTag("Sample"))
            {
                return false;
            }
        }

        // An empty list returns false, so Update does no handling while nothing overlaps.
        return collidingObjects.Count > 0;
    }

    private Vector3 FindAvailablePosition()
    {
        float gap = 0.001f;
        float z = minZ;

        // With the defaults, slots sit at z = -5, -4.499, -3.998 and so on, ten in all, with x and
        // y fixed; the first unoccupied slot wins.
        for (int i = 0; i < maxSpecimens; i++)
        {
            Vector3 position = new Vector3(-3.577f, 0.2227f, z);
            if (!IsPositionOccupied(position))
            {
                return position;
            }

            z += specimenSize + gap;
        }

        return Vector3.zero;
    }

    private bool IsPositionOccupied(Vector3 position)
    {
        foreach (Vector3 occupied in occupiedPositions.Keys)
        {
            // Neighbouring slots are specimenSize + 0.001 apart, so only an entry at this same
            // slot matches.
            if (Vector3.Distance(occupied, position) < specimenSize)
            {
                return true;
            }
        }

        return false;
    }

    private void CheckForReleasedPositions()
    {
        // Removals are gathered first because a Dictionary cannot be changed while it is being
        // enumerated.
        List<Vector3> released = new List<Vector3>();

        foreach (KeyValuePair<Vector3, GameObject> entry in occupiedPositions)
        {
            Vector3 position = entry.Key;
            GameObject specimen = entry.Value;

            // A destroyed prefab compares equal to null under Unity's object equality, which frees
            // its slot.
            if (specimen == null)
            {
                released.Add(position);
            }
            else if (Vector3.Distance(specimen.transform.position, position) > 0.01f)
            {
                // The specimen was moved away from its slot
                released.Add(position);
            }
        }

        foreach (Vector3 position in released)
        {
            occupiedPositions.Remove(position);
        }
    }

    public int GetCurrentPrefabsCount()
    {
        return occupiedPositions.Count;
    }

    public void ClearOccupiedPositions()
    {
        // Matches by name across the whole scene rather than by the dictionary's entries.
        foreach (GameObject obj in FindObjectsOfType<GameObject>())
        {
            if (obj.name == "Specimen(Clone)")
            {
                Destroy(obj);
            }
        }

        occupiedPositions.Clear();
        collidingObjects.Clear();
    }
}
