/*
 * Remembers the latest trigger-entered collider tagged "Bar" and, each frame while it stays,
 * stores the point on that bar closest to this object, in the bar's local space, for other code to
 * read through the getters.
 */
using UnityEngine;

public class BaraDetector : MonoBehaviour
{
    private Transform lastBara; 
    private Vector3 barLocalContact = Vector3.zero;  

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Bar"))
        {
            lastBara = other.transform;
            UpdateContactPoint();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Leaving a bar other than the latest one entered is ignored, so overlapping bars keep the
        // newest reference.
        if (other.CompareTag("Bar") && other.transform == lastBara)
        {
            lastBara = null;
            barLocalContact = Vector3.zero;
        }
    }

    private void Update()
    {
        if (lastBara != null)
        {
            UpdateContactPoint();
        }
    }

    private void UpdateContactPoint()
    {
        if (lastBara == null) return;

        Vector3 contactWorld = lastBara.GetComponent<Collider>().ClosestPoint(transform.position);

        barLocalContact = lastBara.InverseTransformPoint(contactWorld);
    }

    public Transform GetCurrentBara()
    {
        return lastBara;
    }

    public Vector3 GetBarLocalContact()
    {
        return barLocalContact;
    }
}
