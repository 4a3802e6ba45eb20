using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example's scene and drives it with the example's typed commands.</summary>
public abstract class Game
{
    /// <summary>A floor spot inside the human player's station zone.</summary>
    protected static readonly Vector3 StationZone = new Vector3(-3.1f, 0.02f, -1.2f);

    protected readonly GameManager game = FieldScene.Build();

    protected Game()
    {
        Run("wait 2");
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands) Assert.Null(Program.Run(command));
    }

    protected static GameObject Robot => GameObject.Find("Robot(Clone)");

    protected static T Part<T>() => Robot.GetComponentInChildren<T>();

    protected static Transform Held(Transform point) => point.Cast<Transform>().SingleOrDefault();

    /// <summary>Puts a copy of a scene prefab (Blue, Red, Yellow or Specimen) at a world position.</summary>
    protected Transform Piece(string prefab, Vector3 position)
    {
        GameObject original = prefab == "Specimen" ? game.GetObservation().prefabToSpawn
            : game.GetPrefabPlacer().prefabPresets.Select(p => p.prefab).First(p => p.name == prefab);
        return Object.Instantiate(original, position, Quaternion.identity).transform;
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.005f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    protected static void SameRotation(Quaternion expected, Quaternion actual)
    {
        Near(expected * Vector3.forward, actual * Vector3.forward, 0.01f);
        Near(expected * new Vector3(0, 1, 0), actual * new Vector3(0, 1, 0), 0.01f);
    }

    protected static void LooksAt(Transform camera, Vector3 target) =>
        Near((target - camera.position).normalized, camera.rotation * Vector3.forward, 0.01f);
}
