/*
 * Builds the test scene in code on a cleared engine loop: floor, camera, sample and specimen
 * prefabs, a robot prefab, a sample placer, the bar and the human player's station. Robot and
 * Piece mark what they make as prefabs, so those stay out of the running scene and only their
 * copies act. Robot wires its parts to each other before marking, and each copy gets these
 * references remapped into itself. Build ends by handing the placer, bar, station, robot prefab
 * and spawn point to the GameManager through fields set by name.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Does the part of a scene file: builds the field, the robot prefab and the game pieces as plain boxes,
/// with every inspector value and reference set. Nothing here is art; positions are in metres.
/// </summary>
public static class FieldScene
{
    /// <summary>
    /// The robot's spawn point lies on the line z -1.2 that the bar and the station share: 0.5 m
    /// from the bar at x -1.9 and 0.7 m from the station at x -3.1.
    /// </summary>
    public static readonly Vector3 SpawnPosition = new Vector3(-2.4f, 0.1f, -1.2f);

    public static GameManager Build()
    {
        // Clearing first drops the objects, coroutines, input and clock of any earlier run.
        EngineLoop.Clear();

        GameObject field = new GameObject("Field");
        field.transform.localPosition = new Vector3(-1.83f, 0, 0);
        // With the field at x -1.83, the 3.66 m box spans x -3.66 to 0, and its centre at y -0.05
        // puts its top face at y 0.
        Box(field, new Vector3(0, -0.05f, 0), new Vector3(3.66f, 0.1f, 3.66f));
        field.AddComponent<ApplyZeroFriction>();

        GameObject camera = new GameObject("Main Camera");
        camera.transform.localPosition = new Vector3(-2.2f, 1.6f, -3.4f);
        camera.AddComponent<CameraController>();

        GameObject blue = Piece("Blue", "Sample"), specimen = Piece("Specimen", "Specimen");
        GameObject robot = Robot();

        GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        PrefabPlacer placer = new GameObject("PrefabPlacer").AddComponent<PrefabPlacer>();
        // This sample lies 0.35 m on the -X side of the spawn point, within the intake zone's
        // reach from there; y 0.019 is half the piece's 0.038 m height, so it rests on the floor.
        placer.prefabPositions.Add(new PrefabPlacer.PrefabPosition { prefab = blue, position = new Vector3(-2.75f, 0.019f, -1.2f) });
        placer.placementArea.origin = new Vector3(-1.5f, 0.019f, -1.6f);
        placer.placementArea.size = new Vector3(1.2f, 0, 3.0f);
        // The blue prefab serves twice: at the fixed position above and as a preset beside red and
        // yellow.
        foreach (GameObject sample in new[] { Piece("Red", "Sample"), Piece("Yellow", "Sample"), blue })
            placer.prefabPresets.Add(new PrefabPlacer.PrefabPreset { prefab = sample, count = 3, prefabSize = new Vector3(0.1f, 0.04f, 0.1f) });

        GameObject bar = new GameObject("Bar") { tag = "Bar" };
        bar.transform.localPosition = new Vector3(-1.9f, 0.2f, -1.2f);
        // Centred at z -1.2 and 0.8 m long, the bar spans z -1.6 to -0.8; the minZ and maxZ of
        // -0.35 and 0.35 below are smaller than its half-length of 0.4.
        Box(bar, Vector3.zero, new Vector3(0.03f, 0.03f, 0.8f));
        BaraManager baraManager = bar.AddComponent<BaraManager>();
        baraManager.specimenSize = 0.08f;
        baraManager.minZ = -0.35f;
        baraManager.maxZ = 0.35f;

        // The human player's zone lies beside the wall; the specimens it makes hang on the wall at x -3.577.
        GameObject station = new GameObject("Observation");
        station.transform.localPosition = new Vector3(-3.1f, 0.2f, -1.2f);
        Box(station, Vector3.zero, new Vector3(0.4f, 0.38f, 0.4f), true);
        Observation observation = station.AddComponent<Observation>();
        observation.prefabToSpawn = specimen;
        observation.minZ = -1.2f;

        // If one of these fields is renamed, GetField gives null and Set throws a
        // NullReferenceException.
        Inspector.Set(gameManager, "robotPrefab", robot);
        Inspector.Set(gameManager, "spawnPosition", SpawnPosition);
        Inspector.Set(gameManager, "prefabPlacer", placer);
        Inspector.Set(gameManager, "baraManager", baraManager);
        Inspector.Set(gameManager, "observation", observation);
        return gameManager;
    }

    static GameObject Robot()
    {
        GameObject robot = new GameObject("Robot");
        Box(robot, Vector3.zero, new Vector3(0.4f, 0.15f, 0.4f));
        robot.AddComponent<Rigidbody>();
        robot.AddComponent<OmniWheelMovement>();
        Absorption absorption = robot.AddComponent<Absorption>();
        Outtake outtake = robot.AddComponent<Outtake>();
        LiftController lift = robot.AddComponent<LiftController>();

        // The intake slides out along -X; its zone reaches the floor in front and the wall behind the claw.
        absorption.abs = Part("Slide", robot.transform, Vector3.zero);
        absorption.ramp = Part("Ramp", absorption.abs, new Vector3(-0.15f, -0.03f, 0));
        absorption.shuriken1 = Part("Roller1", absorption.abs, new Vector3(-0.2f, -0.05f, 0.08f));
        absorption.shuriken2 = Part("Roller2", absorption.abs, new Vector3(-0.2f, -0.05f, -0.08f));
        Transform zone = Part("IntakeZone", robot.transform, Vector3.zero);
        // Relative to the robot, the zone spans x -0.45 to 0.35 and y -0.1 to 0.3, so with the
        // robot at SpawnPosition's height of 0.1 it reaches down to the floor at y 0.
        Box(zone.gameObject, new Vector3(-0.05f, 0.1f, 0), new Vector3(0.8f, 0.4f, 0.45f), true);
        AbsorptionSystem system = zone.gameObject.AddComponent<AbsorptionSystem>();
        system.attachmentPoint1 = Part("Point1", absorption.abs, new Vector3(-0.18f, -0.06f, 0));
        system.ejectPoint1 = Part("Eject1", absorption.abs, new Vector3(-0.38f, -0.08f, 0));

        // The lift's parent turns so that its sliders' -Z is up; the arm's mount turns back.
        Transform liftBase = Part("Lift", robot.transform, new Vector3(0.1f, 0.05f, 0));
        liftBase.localRotation = Quaternion.Euler(90, 0, 0);
        Transform slider1 = Part("Slider1", liftBase, Vector3.zero), slider2 = Part("Slider2", slider1, Vector3.zero);
        lift.sliders = new List<Transform> { slider1, slider2 };
        Transform mount = Part("ArmMount", slider2, Vector3.zero);
        // Euler(-90, 0, 0) undoes the lift base's turn, so the arm chain keeps the robot's axes
        // while riding both sliders.
        mount.localRotation = Quaternion.Euler(-90, 0, 0);
        outtake.mainArm = Part("MainArm", mount, Vector3.zero);
        outtake.seArm = Part("SecondArm", outtake.mainArm, new Vector3(0, 0.1f, 0));
        outtake.thing = Part("Thing", outtake.seArm, new Vector3(0, 0.03f, 0));
        outtake.clawLeft = Part("ClawLeft", outtake.thing, new Vector3(0, 0, 0.03f));
        outtake.clawRight = Part("ClawRight", outtake.thing, new Vector3(0, 0, -0.03f));
        system.attachmentPoint2 = Part("Point2", outtake.thing, Vector3.zero);
        // Point 2 and its eject point, 0.06 m below it, sit on thing, so they follow the arm.
        system.ejectPoint2 = Part("Eject2", outtake.thing, new Vector3(0, -0.06f, 0));
        Transform detector = Part("BarDetector", outtake.thing, Vector3.zero);
        Box(detector.gameObject, Vector3.zero, new Vector3(0.15f, 0.15f, 0.15f), true);
        system.baraDetector = detector.gameObject.AddComponent<BaraDetector>();

        absorption.sample = system;
        absorption.outtake = outtake;
        system.absorption = absorption;
        system.outtake = outtake;
        outtake.liftController = lift;
        outtake.absorptionSystem = system;
        // As a prefab the robot never runs; each copy gets these references remapped to its own
        // parts.
        EngineLoop.MarkPrefab(robot);
        return robot;
    }

    static GameObject Piece(string name, string tag)
    {
        GameObject piece = new GameObject(name) { tag = tag };
        Box(piece, Vector3.zero, new Vector3(0.09f, 0.038f, 0.038f));
        piece.AddComponent<Rigidbody>();
        EngineLoop.MarkPrefab(piece);
        return piece;
    }

    static Transform Part(string name, Transform parent, Vector3 localPosition)
    {
        Transform part = new GameObject(name).transform;
        part.SetParent(parent, false);
        part.localPosition = localPosition;
        return part;
    }

    static void Box(GameObject owner, Vector3 center, Vector3 size, bool isTrigger = false)
    {
        Collider box = owner.AddComponent<Collider>();
        box.center = center;
        box.size = size;
        box.isTrigger = isTrigger;
    }
}
