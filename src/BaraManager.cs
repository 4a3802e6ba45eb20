/*
 * Parents specimens onto a bar at local positions, keeping their centres at least specimenSize
 * apart within a Z range of minZ to maxZ. PlaceSpecimen tries the requested spot and, if it is
 * taken, searches outward along Z for a free one. Every placed position is recorded so later
 * overlap tests see it, and ClearBar empties that record along with the count.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaraManager : MonoBehaviour
{
    
    [Header("Specimen Settings")]
    public float specimenSize = 0.5f; 
    
    [Header("Bara Limits")]
    public float minZ = -5f;

    public float maxZ = 5f;
    
    public int maxSpecimens = 10; 

    public int specimenCount;  


    private List<Vector3> occupiedPositions = new List<Vector3>();

    public bool PlaceSpecimen(Transform specimen, float desiredX, float desiredY, float desiredZ, Quaternion desiredRotation)
    {

        // Only Z is clamped; X and Y pass through unchanged.
        Vector3 desiredLocalPosition = new Vector3(desiredX, desiredY, Mathf.Clamp(desiredZ, minZ, maxZ));


        if (!IsPositionOccupied(desiredLocalPosition))
        {
            AddSpecimenAtPosition(specimen, desiredLocalPosition, desiredRotation);
            return true;
        }


        Vector3? nearestFreePosition = FindPositionWithoutOverlap(desiredLocalPosition);


        // No value means no free slot was found; a free slot at the local origin is still valid.
        if (nearestFreePosition.HasValue)
        {
            AddSpecimenAtPosition(specimen, nearestFreePosition.Value, desiredRotation);
            return true;
        }

        return false;
    }
    

    private bool IsPositionOccupied(Vector3 localPosition)
    {
        foreach (Vector3 occupiedPos in occupiedPositions)
        {

            // The strict comparison lets two specimens sit exactly specimenSize apart.
            if (Vector3.Distance(occupiedPos, localPosition) < specimenSize)
            {
                return true; 
            }
        }
        return false; 
    }
    

    private Vector3? FindPositionWithoutOverlap(Vector3 desiredLocalPosition)
    {
        for (int step = 1; step <= maxSpecimens; step++)
        {
            // Example with specimenSize 0.5 and z = 0 taken: step 1 tries 0.5 and -0.5. If both
            // are free their distances tie, and the strict comparison below picks the negative
            // side.
            Vector3 pos1 = new Vector3(desiredLocalPosition.x, desiredLocalPosition.y, desiredLocalPosition.z + specimenSize * step);
            Vector3 pos2 = new Vector3(desiredLocalPosition.x, desiredLocalPosition.y, desiredLocalPosition.z - specimenSize * step);


            // Clamping can pull a candidate back onto an occupied spot at the range end; it then
            // fails the overlap test and the search goes on to a larger step.
            if (pos1.z > maxZ) pos1.z = maxZ;
            if (pos2.z < minZ) pos2.z = minZ;


            bool pos1Free = !IsPositionOccupied(pos1) && pos1.z <= maxZ;
            bool pos2Free = !IsPositionOccupied(pos2) && pos2.z >= minZ;


            if (pos1Free && pos2Free)
            {
                return (Vector3.Distance(desiredLocalPosition, pos1) < Vector3.Distance(desiredLocalPosition, pos2)) ? pos1 : pos2;
            }
            else if (pos1Free)
            {
                return pos1;
            }
            else if (pos2Free)
            {
                return pos2;
            }
        }

        return null;
    }
    

    private void AddSpecimenAtPosition(Transform specimen, Vector3 localPosition, Quaternion desiredRotation)
    {
        // World scale is saved before reparenting and divided by the bar's world scale afterwards,
        // so the specimen keeps its size whatever the bar's scale.
        Vector3 originalScale = specimen.lossyScale;
        
        specimen.SetParent(transform, false);
        specimen.localPosition = localPosition;
        specimen.localRotation = desiredRotation;
        
        Vector3 barScale = transform.lossyScale;
        specimen.localScale = new Vector3(
            originalScale.x / barScale.x,
            originalScale.y / barScale.y,
            originalScale.z / barScale.z
        );
        
        occupiedPositions.Add(localPosition);
        specimenCount++;
    }
    
    public int GetSpecimenCount()
    {
        return specimenCount;
    }
    
    public void ClearBar()
    {
        // Destroys every child of the bar, not only specimens added here.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        occupiedPositions.Clear();
        specimenCount = 0;
    }
}
