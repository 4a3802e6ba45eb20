/*
 * Moves a set of slider transforms back along their local Z axis to a depth measured from where
 * each started, animating them one after another inside a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LiftController : MonoBehaviour
{
   [Header("Lift Settings")]
    public List<Transform> sliders; 
    public float maxDistance = 0.1672f; 
    public float speed = 6f; 
    private List<Vector3> initialPositions; 

    void Start()
    {
        // Start positions are captured once, so each move is an absolute offset from them: calling
        // with 0.05 twice leaves the sliders at 0.05, not 0.1.
        initialPositions = new List<Vector3>();

        foreach (Transform slider in sliders)
        {
            initialPositions.Add(slider.localPosition);
        }
    }

    public void MoveLiftSmooth(float movement)
    {
        movement = Mathf.Clamp(movement, 0, maxDistance);
        StartCoroutine(SmoothMove(movement));
    }

    private IEnumerator SmoothMove(float movement)
    {
        // Sliders animate in sequence; each takes about 1/speed seconds before the next one
        // starts.
        for (int i = 0; i < sliders.Count; i++)
        {
            if (sliders[i] != null)
            {
                Vector3 startPosition = sliders[i].localPosition;
                Vector3 targetPosition = initialPositions[i];
                targetPosition.z -= movement;

                float elapsedTime = 0f;
                while (elapsedTime < 1f)
                {
                    elapsedTime += Time.deltaTime * speed;
                    sliders[i].localPosition = Vector3.Lerp(startPosition, targetPosition, elapsedTime);
                    yield return null;
                }

                sliders[i].localPosition = targetPosition; 
            }
        }
    }
}
