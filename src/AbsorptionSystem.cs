/*
 * Lets the robot pick up tagged objects at two holding points, move them from one point to the
 * other, and release them. Work is driven by per-frame checks in Update and by handleclaw, which
 * Outtake calls on a button press. Trigger callbacks sort nearby objects into two candidate lists
 * by height. An absorb picks the nearest candidate, reparents it to a point and eases it in over
 * several frames in a coroutine. absorbedSample1 and absorbedSample2 record what each point holds;
 * transfer and eject update them through callbacks when their motion ends, while absorb sets them
 * before the coroutine starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbsorptionSystem : MonoBehaviour
{
    [Header("Attachment & Eject Points")]
    // Punct 1 (colt)
    public Transform attachmentPoint1;

    // Punct 2 (Claw)
    public Transform attachmentPoint2;

    public Transform ejectPoint1;
    public Transform ejectPoint2;

    // Mostre atașate
    Transform absorbedSample1;
    /// <summary>
    /// What point 2 holds, or null when empty; it is set as soon as a pickup starts rather than
    /// when the piece arrives, and Outtake reads it through HasSampleAtPoint2.
    /// </summary>
    public Transform absorbedSample2;

    [Header("Speeds & Settings")]
    public float absorptionSpeed = 5f;
    /// <summary>
    /// Eject travel time is the straight-line distance divided by this value, e.g. 2 units at speed
    /// 5 gives 0.4 s.
    /// </summary>
    public float ejectSpeed = 5f;
    /// <summary>
    /// Degrees per second used by all three coroutines; it caps turning, so an ejected piece may
    /// still be turning when its move ends, while absorb to point 1 and transfer snap the rotation
    /// at the end.
    /// </summary>
    public float rotationSpeed = 200f;

    [Header("Tags")]
    public string sampleTag = "Sample";
    public string specimenTag = "Specimen";

    [Header("Other Scripts")]
    public Absorption absorption;
    public Outtake outtake;

    [Header("Continuous Absorb/Eject Toggles")]
    // Toggles pentru Point1
    public bool isAbsorbingPoint1 = false;
    public bool isEjectingPoint1 = false;

    // Range uri
    List<Transform> samplesInRange1 = new List<Transform>();
    /// <summary>
    /// Candidates strictly below attachmentPoint1's height go in the first list, all others in the
    /// second; a picked piece is removed from both so neither point can choose it again while it is
    /// held.
    /// </summary>
    List<Transform> samplesInRange2 = new List<Transform>();
    /// <summary>
    /// Filled by OnTriggerEnter for objects entering the upper zone, keyed by transform, keeping
    /// the world rotation from the first entry only.
    /// </summary>
    Dictionary<Transform, Quaternion> originalRotations = new Dictionary<Transform, Quaternion>();

    [Header("Detector")]
    public BaraDetector baraDetector;

    /// <summary>
    /// Point 1 is driven by the two toggle fields every frame rather than by a button press: while
    /// absorbing is on and point 1 is empty it keeps retrying, so a piece that enters range later
    /// is picked up without another press.
    /// </summary>
    void Update()
    {
        // Safe abosrbtion la Point1
        if (isAbsorbingPoint1 && absorbedSample1 == null)
        {
            AttemptAbsorbSample1();
        }

        // Continuous eject activa; EjectSample detaches the piece at once, so a piece no longer
        // on point 1 is already being ejected and gets no second coroutine.
        if (isEjectingPoint1 && absorbedSample1 != null && absorbedSample1.parent == attachmentPoint1)
        {
            StartCoroutine(EjectSample(absorbedSample1, ejectPoint1, () =>
            {
                absorbedSample1 = null;
            }));
        }


    }

    /// <summary>
    /// Handles one press of the claw button. The outcome depends on whether the outtake is down,
    /// whether Absorption is extended, what each point holds, the held piece's tag, and whether the
    /// claw is open. When down, branches that set handled leave the claw alone, and any case they
    /// do not cover falls through to a plain claw toggle.
    /// </summary>
    public void handleclaw()
    {
        if (outtake.isOuttakeDown)
        {   // mana jos
            bool handled = false;

            // Punctul de sus  NU este inta
            if (!absorption.isExtended)
            {
                // saq avem specimen in prinsa
                if (absorbedSample2 != null && absorbedSample2.CompareTag(specimenTag))
                {   
                    handled = true;
                    // niciun lucru
                }
                // Saq avem sample in claw si NIMIC in prinsa
                else if (absorbedSample1 != null && absorbedSample2 == null)
                {   
                    // The claw closes first, then the piece flies from point 1 to point 2; both
                    // fields change only when TransferSample finishes, so until then point 1 still
                    // reports the piece.
                    outtake.SetClawState(false);
                    StartCoroutine(TransferSample(attachmentPoint1, attachmentPoint2, absorbedSample1, sample =>
                    {
                        absorbedSample1 = null;
                        absorbedSample2 = sample;
                    }));
                    handled = true;
                }
            }
            else  // Punctul de sus este inta
            {
                // Extended with something at point 2 does nothing; with point 2 empty the claw
                // only toggles.
                if (absorbedSample2 != null)
                {   
                    handled = true;
                }
                else
                {
                    outtake.ToggleClaw();
                    handled = true;
                }
            }

            // Reached only when not extended and neither case matched, e.g. both points empty, or
            // point 2 holding a Sample-tagged piece.
            if (!handled)
            {
                outtake.ToggleClaw();
            }
        }
        else if (absorbedSample2 != null)
        {
            // mana sus
            if (absorbedSample2.CompareTag(sampleTag))
            {   
                // Up with a Sample-tagged piece: the claw opens and the piece is thrown to
                // ejectPoint2 whatever the claw's previous state.
                outtake.SetClawState(true);
                
                StartCoroutine(EjectSample(absorbedSample2, ejectPoint2, () =>
                {   
                    absorbedSample2 = null;
                    
                }));
               
            }
            else if (absorbedSample2.CompareTag(specimenTag))
            {   
                // Specimens are placed or ejected only with the claw closed; with the claw open
                // this press does nothing.
                if(outtake.isClawOpen==false){
                    Transform currentBara = baraDetector.GetCurrentBara();
                    if (currentBara != null)
                    {
                        // Dacă există o bară, obținem script-ul BaraManager
                        BaraManager baraManager = currentBara.GetComponent<BaraManager>();
                        // If the bar has no BaraManager or PlaceSpecimen returns false, the
                        // specimen stays held and the claw stays closed.
                        if (baraManager != null)
                        {
                            // Folosim punctul exact al coliziunii calculat local de BaraDetector
                            Vector3 localContact = baraDetector.GetBarLocalContact();

                            // Definim localX, localY cum vrei tu (mereu -0.0452, -0.0842)
                            float localX = -0.0452f;
                            float localY = -0.0842f;
                            // X and Y are fixed offsets in the bar's local space and only Z
                            // follows the contact point, so the specimen lands at the same
                            // cross-section position anywhere along the bar.
                            float localZ = localContact.z;

                            // Rotația fixă (90 pe Z)
                            Quaternion rotation = Quaternion.Euler(0f, 0f, 90f);

                            // Plasăm specimenul pe segment, la pozitia X,Y,Z local
                            bool success = baraManager.PlaceSpecimen(
                                absorbedSample2,
                                localX,
                                localY,
                                localZ,
                                rotation
                            );
                            if (success)
                            {
                                // Dacă s-a plasat cu succes, resetăm claw-ul
                                absorbedSample2 = null;
                                outtake.SetClawState(true); // Deschidem claw-ul
                            }
                        }
                    }
                    else
                    {
                        // With no bar detected, the specimen is opened out and ejected the same
                        // way as a Sample.
                        outtake.SetClawState(true);
                        StartCoroutine(EjectSample(absorbedSample2, ejectPoint2, () =>
                        {
                            absorbedSample2 = null;
                        }));
                    }
                }
            }
        }
        else
        {
            // Up with point 2 empty: an open claw closes and tries to grab the nearest candidate
            // of either tag from the upper list, closing even if nothing is in range; a closed
            // claw just opens.
            if (outtake.isClawOpen)
            {
                outtake.SetClawState(false);
                AttemptAbsorbSpecimen2();
                
            }
            else
            {
                outtake.SetClawState(true);
            }
        }
    }
    // METODE ABSORBTIE / EJECT /// TRANSFER

    private void AttemptAbsorbSample1()
    {
        // Only Sample-tagged candidates from the lower list qualify at point 1. The field is set
        // before the coroutine starts, so Update stops retrying from the next frame.
        if (samplesInRange1.Count == 0) return;

        Transform sample = GetClosestWithTag(attachmentPoint1, samplesInRange1, sampleTag);
        if (sample == null) return;

        samplesInRange1.Remove(sample);
        samplesInRange2.Remove(sample);
        absorbedSample1 = sample;

        StartCoroutine(AbsorbSample(sample, attachmentPoint1, absorbed => { }));
    }

    private void AttemptAbsorbSpecimen2()
    {
        if (samplesInRange2.Count == 0) return;

        // Point 2 accepts either tag, and the nearest candidate wins whatever its tag.
        Transform sample = GetClosestWithTags(
            attachmentPoint2,
            samplesInRange2,
            new string[] { sampleTag, specimenTag }
        );
        if (sample == null) return;

        samplesInRange2.Remove(sample);
        samplesInRange1.Remove(sample);
        absorbedSample2 = sample;

        StartCoroutine(AbsorbSample(sample, attachmentPoint2, absorbed => { }));
    }

    /// TRIGGERS
    private void OnTriggerEnter(Collider other)
    {
        // Objects are sorted once, on entry, by height against attachmentPoint1; one that crosses
        // that height while staying inside the trigger keeps its first list, and untagged
        // colliders are ignored.
        if (other.CompareTag(sampleTag) || other.CompareTag(specimenTag))
        {
            
            if (other.transform.position.y < attachmentPoint1.position.y)
            {
                if (!samplesInRange1.Contains(other.transform))
                    samplesInRange1.Add(other.transform);
            }
            else
            {
                if (!samplesInRange2.Contains(other.transform))
                {
                    samplesInRange2.Add(other.transform);
                    if (!originalRotations.ContainsKey(other.transform))
                    {
                        originalRotations[other.transform] = other.transform.rotation;
                    }
                       
                }
            }
        }

    }

    private void OnTriggerExit(Collider other)
    {
        // List.Remove returns false without error when the item is absent, so any collider, tagged
        // or not, can pass through here.
        samplesInRange1.Remove(other.transform);
        samplesInRange2.Remove(other.transform);
    }

    /// ABSORB / EJECT / TRANSFER
    private IEnumerator AbsorbSample(Transform sample, Transform attachmentPoint, System.Action<Transform> onAbsorbComplete)
    {
        if (sample == null) yield break;

        // Kinematic with collisions off, so physics does not fight the frame-by-frame move and the
        // piece does not collide while held.
        Rigidbody rb = sample.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.detectCollisions = false;
        }

        // worldPositionStays keeps the piece where it is, so its local position starts as its
        // offset from the point and is then pulled to zero.
        sample.SetParent(attachmentPoint, true);

        Vector3 targetLocalPos = Vector3.zero;
        Quaternion targetLocalRot = Quaternion.identity;


        // Dacă e point 2 și avem un unghi stocat, folosim rotația inițială
        if (attachmentPoint == attachmentPoint2 && originalRotations.ContainsKey(sample))
        {
            targetLocalRot = originalRotations[sample];
        }



        // Each frame moves the piece by a fraction absorptionSpeed * deltaTime of the remaining
        // gap, e.g. 5 * 0.02 = 0.1, or 10% per frame, so it eases in and snaps once within 0.01.
        // For point 2 the rotation is never written, so the piece keeps the rotation it had
        // relative to the point when it was parented.
        while (true)
        {
            if (Vector3.Distance(sample.localPosition, targetLocalPos) <= 0.01f)
            {
                sample.localPosition = targetLocalPos;

                // Dacă nu e point 2, aliniem la unghi 0
                if (attachmentPoint != attachmentPoint2)
                {
                    sample.localRotation = targetLocalRot;
                }

                // Both callers pass empty callbacks, because the held field was already set before
                // this coroutine started.
                onAbsorbComplete?.Invoke(sample);
                yield break;
            }

            sample.localPosition = Vector3.Lerp(
                sample.localPosition,
                targetLocalPos,
                absorptionSpeed * Time.deltaTime
            );

            if (attachmentPoint != attachmentPoint2)
            {
                sample.localRotation = Quaternion.RotateTowards(
                    sample.localRotation,
                    targetLocalRot,
                    rotationSpeed * Time.deltaTime
                );
            }

            yield return null;
        }
    }

    /// <summary>
    /// Releases a piece: unparents it and hands it back to physics, yet still drives it in a
    /// straight line to the eject point over distance / ejectSpeed seconds. Position uses a fixed
    /// start and end with t clamped to 1, so it ends exactly on the point, while rotation only
    /// turns at rotationSpeed. A zero distance skips the loop and runs the callback at once.
    /// </summary>
    private IEnumerator EjectSample(Transform sample, Transform ejectPoint, System.Action onEjectComplete)
    {
        if (sample == null) yield break;

        sample.SetParent(null);

        Rigidbody rb = sample.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.detectCollisions = true;

            // Only ejects to point 2 switch gravity on and clear constraints; ejects from point 1
            // keep whatever the Rigidbody already had.
            if (ejectPoint == ejectPoint2)
            {
                rb.useGravity = true;
                rb.constraints = RigidbodyConstraints.None;
            }
        }

        Vector3 startPoint = sample.position;
        Quaternion startRotation = sample.rotation;
        Vector3 endPoint = ejectPoint.position;
        Quaternion endRotation = ejectPoint.rotation;

        float travelTime = Vector3.Distance(startPoint, endPoint) / ejectSpeed;
        float elapsedTime = 0f;

        while (elapsedTime < travelTime)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / travelTime);

            sample.position = Vector3.Lerp(startPoint, endPoint, t);

            sample.rotation = Quaternion.RotateTowards(
                sample.rotation,
                endRotation,
                rotationSpeed * Time.deltaTime
            );

            yield return null;
        }

        onEjectComplete?.Invoke();
    }

    /// <summary>
    /// Moves a piece to toPoint in world space with physics off, easing a fraction absorptionSpeed
    /// * deltaTime of the gap each frame toward the point's current pose, so a moving target is
    /// followed. Within 0.01 it snaps to the exact pose, and only then parents the piece and calls
    /// back, so the holder fields never show the piece at both points.
    /// </summary>
    private IEnumerator TransferSample(
        Transform fromPoint,
        Transform toPoint,
        Transform sample,
        System.Action<Transform> onTransferComplete
    )
    {
        if (sample == null) yield break;

        sample.SetParent(null);

        Rigidbody rb = sample.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.detectCollisions = false;
        }

        while (Vector3.Distance(sample.position, toPoint.position) > 0.01f)
        {
            sample.position = Vector3.Lerp(
                sample.position,
                toPoint.position,
                absorptionSpeed * Time.deltaTime
            );

            sample.rotation = Quaternion.RotateTowards(
                sample.rotation,
                toPoint.rotation,
                rotationSpeed * Time.deltaTime
            );

            yield return null;
        }

        sample.position = toPoint.position;
        sample.rotation = toPoint.rotation;

        sample.SetParent(toPoint);
        onTransferComplete?.Invoke(sample);
    }

    /// CLOSEST OBJ TAGS
    private Transform GetClosestWithTag(Transform attachPoint,
                                        List<Transform> samples,
                                        string requiredTag)
    {
        // Linear scan for the nearest listed transform with the tag, measured by world distance to
        // the point. A tie keeps the earlier entry, no match returns null, and Unity's overloaded
        // == makes destroyed entries compare equal to null, so they are skipped.
        Transform closest = null;
        float minDist = float.MaxValue;

        foreach (Transform t in samples)
        {
            if (t == null || t.gameObject == null) continue;

            if (t.CompareTag(requiredTag))
            {
                float dist = Vector3.Distance(t.position, attachPoint.position);
                if (dist < minDist)
                {
                    minDist = dist;
                    closest = t;
                }
            }
        }
        return closest;
    }

    private Transform GetClosestWithTags(Transform attachPoint,
                                         List<Transform> samples,
                                         string[] validTags)
    {
        Transform closest = null;
        float minDist = float.MaxValue;

        foreach (Transform t in samples)
        {
            // Same scan, but a candidate qualifies if it has any one of the given tags.
            if (t == null) continue;

            bool matchesTag = false;
            foreach (var tag in validTags)
            {
                if (t.CompareTag(tag))
                {
                    matchesTag = true;
                    break;
                }
            }
            if (matchesTag)
            {
                float dist = Vector3.Distance(t.position, attachPoint.position);
                if (dist < minDist)
                {
                    minDist = dist;
                    closest = t;
                }
            }
        }
        return closest;
    }


    /// <summary>
    /// Lets Outtake avoid opening the claw on returning to Down while point 2 holds something.
    /// </summary>
    public bool HasSampleAtPoint2()
    {
        return absorbedSample2 != null;
    }
}
