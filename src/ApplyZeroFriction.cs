/*
 * Builds one physics material at startup from the inspector friction and bounce values and assigns
 * it to every collider on this object and its children, then logs how many colliders it changed.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ApplyZeroFriction : MonoBehaviour
{
    [Header("Physics Material Settings")]
    public string materialName = "ZeroFriction";
    public float staticFriction;
    public float dynamicFriction;
    public float bounciness;
    
    void Start()
    {
        // Create a new physics material at runtime
        PhysicsMaterial runtimeMaterial = new PhysicsMaterial(materialName)
        {
            staticFriction = this.staticFriction,
            dynamicFriction = this.dynamicFriction,
            bounciness = this.bounciness,
            frictionCombine = PhysicsMaterialCombine.Minimum,
            bounceCombine = PhysicsMaterialCombine.Minimum
        };
        
        // Apply the material to all colliders on this object and its children
        Collider[] colliders = GetComponentsInChildren<Collider>();
        // Minimum combine makes a contact use the lower of the two surfaces' values, so with the
        // zero defaults these colliders stay frictionless against any surface.
        foreach (Collider col in colliders)
        {
            col.material = runtimeMaterial;
        }
        
        Debug.Log($"Applied {materialName} to {colliders.Length} colliders on {gameObject.name}");
    }
}
