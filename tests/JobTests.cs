/*
 * Checks each visible job of the example's robot and field by driving the scene through typed
 * commands and then reading positions, rotations, tags, counts and public fields of the scripts.
 * Every test inherits Game, whose field initializer builds the scene with FieldScene.Build and
 * whose constructor runs one short wait before the test body starts. The Part, Held and Piece
 * helpers find robot parts, the single child held at an attachment point, and fresh copies of
 * scene prefabs. Expected values are taken from the scripts' own tuning fields wherever they
 * exist, so changing a tuning value should not break a test. The tests share one engine scene and
 * run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test a job of the program, on the example's scene, driven by its typed commands.</summary>
public class JobTests : Game
{
    [Fact]
    public void StartSpawnsTheRobotAndRReplacesItAndResetsPiecesBarAndStation()
    {
        // The first robot is kept so the test can later prove that R destroyed it rather than
        // moving it back.
        GameObject first = Robot;
        Near(FieldScene.SpawnPosition, first.transform.position);
        // Gives the bar one specimen, which the reset must then remove.
        game.GetBaraManager().PlaceSpecimen(Piece("Specimen", Vector3.zero), 0, 0, 0, Quaternion.identity);
        Piece("Blue", StationZone);
        Run("hold W 10", "wait 5");
        // The blue piece left in the station zone has become one station specimen, another count
        // the reset must clear.
        Assert.Equal(1, game.GetObservation().GetCurrentPrefabsCount());

        Run("press R", "wait 1");

        // This uses the stub's == operator, which makes a destroyed object equal null.
        Assert.True(first == null);
        Near(FieldScene.SpawnPosition, Robot.transform.position);
        // Exactly one robot clone must exist, so the reset replaced the robot instead of adding a
        // second one.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GameObject>(), o => o.name == "Robot(Clone)");
        // The field is restocked with the same ten samples it starts with.
        Assert.Equal(10, GameObject.FindGameObjectsWithTag("Sample").Length);
        Assert.Equal(0, game.GetBaraManager().GetSpecimenCount());
        Assert.Equal(0, game.GetObservation().GetCurrentPrefabsCount());
        Assert.Empty(GameObject.FindGameObjectsWithTag("Specimen"));
    }

    [Fact]
    public void FieldPiecesAreTheFixedOneAndEachPresetsCountInsideTheRectangle()
    {
        GameObject[] samples = GameObject.FindGameObjectsWithTag("Sample");
        Assert.Equal(10, samples.Length);
        // The fixed blue piece must sit at its exact spot, within 1e-4.
        Assert.Single(samples, s => s.name == "Blue(Clone)" && Vector3.Distance(s.transform.position, new Vector3(-2.75f, 0.019f, -1.2f)) < 1e-4f);
        Assert.Equal(3, samples.Count(s => s.name == "Red(Clone)"));
        Assert.Equal(3, samples.Count(s => s.name == "Yellow(Clone)"));
        // The filter x > -2 leaves out the fixed blue at x -2.75, so only the randomly placed
        // pieces are checked against the rectangle x ≤ -0.3, -1.6 ≤ z ≤ 1.4.
        Assert.All(samples.Where(s => s.transform.position.x > -2f), s =>
            Assert.True(s.transform.position.x <= -0.3f && s.transform.position.z >= -1.6f && s.transform.position.z <= 1.4f));
    }

    [Fact]
    public void DrivingMovesTheRobotFieldCentricBrakesToAStopAndTurnsItUpright()
    {
        Run("hold W 20", "wait 40");
        Vector3 stopped = Robot.transform.position;
        // A further wait that moves the robot by no more than 0.002 shows that it braked to rest
        // once W was released.
        Run("wait 5");

        Near(stopped, Robot.transform.position, 0.002f);
        // W moves the robot more than 0.2 along world +x while y and z stay at the spawn values,
        // which is the field-centric direction.
        Assert.True(stopped.x > FieldScene.SpawnPosition.x + 0.2f);
        Assert.Equal(FieldScene.SpawnPosition.y, stopped.y, 4);
        Assert.Equal(FieldScene.SpawnPosition.z, stopped.z, 3);

        Run("hold E 10", "wait 40");
        Vector3 euler = Robot.transform.rotation.eulerAngles;
        // E must leave a yaw between 5 and 90 degrees, with pitch and roll still zero to three
        // decimals.
        Assert.InRange(euler.y, 5f, 90f);
        Assert.Equal(0, euler.x, 3);
        Assert.Equal(0, euler.z, 3);
        Assert.All(Robot.GetComponentsInChildren<Collider>(), c => Assert.Equal("HighFriction", c.material.name));

        OmniWheelMovement drive = Part<OmniWheelMovement>();
        Run("axis verticalDpad -1 60");
        // A vertical dpad value of -1 must give at least 1 of +x speed and no more than
        // dpadSpeedMultiplier times maxSpeed, plus 0.1 of slack.
        Assert.InRange(Robot.GetComponent<Rigidbody>().linearVelocity.x, 1f, drive.dpadSpeedMultiplier * drive.maxSpeed + 0.1f);
    }

    [Fact]
    public void IntakeButtonsSlideTiltAndSpinAndRetractingWithAnEmptyClawOpensIt()
    {
        Absorption intake = Part<Absorption>();
        AbsorptionSystem system = Part<AbsorptionSystem>();
        Outtake outtake = Part<Outtake>();
        // The claw is closed first, so that its opening at the end can only come from the retract.
        Run("press RightBumperP2");
        Assert.False(outtake.isClawOpen);

        Run("press Extendo", "wait 20", "press Cuva", "wait 20");
        Near(intake.localExtendedPosition, intake.abs.localPosition, 1e-4f);
        SameRotation(Quaternion.Euler(intake.rotationDown), intake.ramp.localRotation);

        Run("press RightBumper");
        float before = intake.shuriken1.localRotation.eulerAngles.z;
        Run("wait 1");
        Assert.True(system.isAbsorbingPoint1);
        // The spin turns z down, and the +360 wrap keeps the difference positive: a z of 5 before
        // and 349 after gives (5 - 349 + 360) % 360 = 16 degrees in one step.
        Assert.Equal(16f, (before - intake.shuriken1.localRotation.eulerAngles.z + 360) % 360, 2);

        Run("press Extendo", "wait 20");
        Near(intake.localRetractedPosition, intake.abs.localPosition, 1e-4f);
        SameRotation(Quaternion.Euler(intake.rotationUp), intake.ramp.localRotation);
        Assert.True(outtake.isClawOpen);
    }

    [Fact]
    public void AbsorbingPullsTheNearestSampleOntoPointOneAndEjectingLetsItGoAtEjectPointOne()
    {
        AbsorptionSystem system = Part<AbsorptionSystem>();
        // A red piece is added as a second candidate, yet the fixed blue at x -2.75 is the one
        // expected on point one.
        Piece("Red", new Vector3(-2.15f, 0.019f, -1.2f));
        Run("press RightBumper", "wait 30");

        Transform held = Held(system.attachmentPoint1);
        Assert.Equal("Blue(Clone)", held.name);
        Near(system.attachmentPoint1.position, held.position, 0.01f);
        // While it is held, the sample's rigidbody is kinematic, so the physics step leaves it
        // where the system puts it.
        Assert.True(held.GetComponent<Rigidbody>().isKinematic);

        // Turning eject point one by 90 degrees of yaw gives the ejected piece a rotation to turn
        // toward.
        system.ejectPoint1.localRotation = Quaternion.Euler(0, 90, 0);
        // The travel time is taken before ejecting. For example, a distance of 0.2 at an
        // ejectSpeed of 1 gives 0.2 s, so with a rotationSpeed of 90 the yaw may reach at most 90
        // × (0.2 + 0.02) = 19.8 degrees.
        float travelTime = Vector3.Distance(held.position, system.ejectPoint1.position) / system.ejectSpeed;
        Run("press LeftBumper", "wait 10");
        Assert.Null(Held(system.attachmentPoint1));
        Assert.InRange(held.rotation.eulerAngles.y, 1f, system.rotationSpeed * (travelTime + Time.deltaTime));
        Near(system.ejectPoint1.position, held.position, 0.001f);
        // Once released the piece is dynamic again.
        Assert.False(held.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void TheClawTakesThePieceAtPointOneWhileTheArmIsDownAndTheIntakeIn()
    {
        AbsorptionSystem system = Part<AbsorptionSystem>();
        // The intake takes the piece onto point one first, then RightBumperP2 has the claw take it
        // over.
        Run("press RightBumper", "wait 30", "press RightBumperP2", "wait 40");

        Assert.Null(Held(system.attachmentPoint1));
        Assert.Equal("Blue(Clone)", Held(system.attachmentPoint2).name);
        Near(system.attachmentPoint2.position, Held(system.attachmentPoint2).position, 0.001f);
        Assert.False(Part<Outtake>().isClawOpen);
    }

    [Fact]
    public void ArmPresetsSetEveryJointAndTheLiftAndTheTriggerFlipsTheTurningPartOncePerPress()
    {
        Outtake outtake = Part<Outtake>();
        Run("press YP2", "wait 80");

        Assert.Equal(Outtake.outtakeState.Basket, outtake.currentState);
        SameRotation(Quaternion.Euler(outtake.mainArmRotationBasket), outtake.mainArm.localRotation);
        SameRotation(Quaternion.Euler(outtake.seArmRotationBasket), outtake.seArm.localRotation);
        SameRotation(Quaternion.Euler(outtake.thingTurnedRotation), outtake.thing.localRotation);
        // The sliders move along local -z, so the basket lift height lifBasket appears as z =
        // -lifBasket.
        Assert.All(Part<LiftController>().sliders, s => Assert.Equal(-outtake.lifBasket, s.localPosition.z, 4));

        // A full right trigger must flip the turning part from its turned pose back to straight.
        Run("axis RightTriggerP2 1 10", "wait 40");
        SameRotation(Quaternion.Euler(outtake.thingStraightRotation), outtake.thing.localRotation);
    }

    [Fact]
    public void TheLiftMovesOneSliderAfterAnotherToItsStartShiftedDownZ()
    {
        LiftController lift = Part<LiftController>();
        Run("press XP2", "wait 4");
        // Early on the first slider is partway out while the second is still at 0, which shows
        // they move in turn.
        Assert.InRange(lift.sliders[0].localPosition.z, -0.13f, -0.01f);
        Assert.Equal(0, lift.sliders[1].localPosition.z, 4);

        Run("wait 30");
        // In the end every slider rests at -liftPit.
        Assert.All(lift.sliders, s => Assert.Equal(-Part<Outtake>().liftPit, s.localPosition.z, 4));
    }

    [Fact]
    public void ASpecimenInTheRaisedClawIsHungOnTheBarItTouches()
    {
        Run("press AP2", "wait 60");
        Transform specimen = Piece("Specimen", new Vector3(-2.2f, 0.2f, -1.2f));
        // The arm is raised, the claw closes on the specimen, the robot drives into the bar, and a
        // second RightBumperP2 releases it.
        Run("press RightBumperP2", "wait 40", "hold W 19", "wait 20", "press RightBumperP2");

        BaraManager bar = game.GetBaraManager();
        Assert.Equal(1, bar.GetSpecimenCount());
        Assert.Contains(bar.transform.Cast<Transform>(), t => t == specimen);
        // The hung specimen takes fixed offsets and a 90-degree roll in the bar's space, and keeps
        // a world scale of 1.
        Near(new Vector3(-0.0452f, -0.0842f, 0), specimen.localPosition, 0.01f);
        SameRotation(Quaternion.Euler(0, 0, 90), specimen.localRotation);
        Near(new Vector3(1, 1, 1), specimen.lossyScale, 1e-4f);
        Assert.True(Part<Outtake>().isClawOpen);
    }

    [Fact]
    public void TheDetectorRemembersTheBarItTouchesAndForgetsItOnLeaving()
    {
        BaraDetector detector = Part<BaraDetector>();
        Transform bar = game.GetBaraManager().transform;
        Run("press AP2", "wait 60", "hold W 19", "wait 20");

        Assert.Same(bar, detector.GetCurrentBara());
        Vector3 contact = detector.GetBarLocalContact();
        // The remembered contact must equal the bar collider's closest point to the detector,
        // expressed in the bar's local space.
        Near(bar.InverseTransformPoint(bar.GetComponent<Collider>().ClosestPoint(detector.transform.position)), contact, 1e-4f);

        Run("hold S 19", "wait 20");
        Assert.Null(detector.GetCurrentBara());
        // After leaving, the detector reports no bar and a zero contact.
        Assert.Equal(Vector3.zero, detector.GetBarLocalContact());
    }

    [Fact]
    public void ABlueSampleLeftInTheStationZoneBecomesASpecimenOnTheWall()
    {
        Run("press RightBumper", "wait 30", "hold S 18", "wait 20", "press LeftBumper", "wait 10");
        // The blue is ejected in the zone, but the count stays 0 while the robot is still there.
        Assert.Equal(0, game.GetObservation().GetCurrentPrefabsCount());

        Run("hold W 18", "wait 20");
        // Conversion happens only once the robot has driven away.
        Assert.Equal(1, game.GetObservation().GetCurrentPrefabsCount());
        Transform specimen = GameObject.FindGameObjectsWithTag("Specimen").Single().transform;
        Near(new Vector3(-3.577f, 0.2227f, -1.2f), specimen.position, 1e-4f);
        // No blue sample may remain on the station side, where x < -2.
        Assert.DoesNotContain(GameObject.FindGameObjectsWithTag("Sample"), s => s.name == "Blue(Clone)" && s.transform.position.x < -2f);
    }

    [Fact]
    public void TheCameraTurnsTowardTheActiveMechanismAndEscapeFreesTheCursor()
    {
        Transform camera = GameObject.Find("Main Camera").transform;
        // At the start the cursor is locked and hidden.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);

        Run("press AP2", "wait 100");
        // Each preset change moves the camera's aim, in turn at the main arm, at the robot and at
        // the intake slide, and each aim is checked after 100 steps.
        LooksAt(camera, Part<Outtake>().mainArm.position);
        Run("press Extendo", "wait 100");
        LooksAt(camera, Robot.transform.position);
        Run("press AP2", "wait 100");
        LooksAt(camera, Part<Absorption>().abs.position);

        Run("press Escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void TheFieldGetsTheLowFrictionMaterialAndOneLineSaysHowMany()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            // A second scene is built while the console is captured, so that its friction message
            // can be read; finally restores the console even if the build throws.
            FieldScene.Build();
            Run("wait 1");
        }
        finally
        {
            Console.SetOut(console);
        }

        PhysicsMaterial material = GameObject.Find("Field").GetComponent<Collider>().material;
        Assert.Equal("ZeroFriction", material.name);
        Assert.Equal(0f, material.staticFriction + material.dynamicFriction + material.bounciness);
        Assert.Equal(PhysicsMaterialCombine.Minimum, material.frictionCombine);
        Assert.Equal(PhysicsMaterialCombine.Minimum, material.bounceCombine);
        // The log must be that single line, reporting one collider on Field.
        Assert.Equal("Applied ZeroFriction to 1 colliders on Field", log.ToString().Trim());
    }
}
