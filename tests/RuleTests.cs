/*
 * Checks the rules and branches behind the jobs, grouped by the script that holds them: bar
 * placement, station conversion and slots, claw handling with the arm up or down, the intake ramp
 * and roller flags, the arm presets and lift limits, random placement, the camera after a reset,
 * and robot-centric driving. Like JobTests it inherits Game, so each test starts from
 * FieldScene.Build and one short wait and drives the scene with typed commands. Several tests
 * first change public fields or call script methods directly to reach edge cases that normal play
 * rarely reaches.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules and branches that the jobs rest on, grouped by the script that holds them.</summary>
public class RuleTests : Game
{
    // BaraManager

    [Fact]
    public void TheBarClampsZSearchesOutwardKeepsWorldSizeAndRefusesWhenNoSlotIsFree()
    {
        BaraManager bar = game.GetBaraManager();
        // The bar is scaled by 2, so the check that a placed specimen keeps a world scale of 1
        // really tests the scale compensation.
        bar.transform.localScale = new Vector3(2, 2, 2);
        Transform first = Piece("Specimen", Vector3.zero), second = Piece("Specimen", Vector3.zero), third = Piece("Specimen", Vector3.zero);

        Assert.True(bar.PlaceSpecimen(first, 0, 0, 1f, Quaternion.identity));
        // A z of 1, beyond the bar, is clamped to maxZ.
        Assert.Equal(bar.maxZ, first.localPosition.z, 5);
        Near(new Vector3(1, 1, 1), first.lossyScale, 1e-4f);

        Assert.True(bar.PlaceSpecimen(second, 0, 0, 0.34f, Quaternion.identity));
        // The specimen lands one specimenSize below the asked 0.34, so the asked spot was not free
        // and the search took the next slot.
        Assert.Equal(0.34f - bar.specimenSize, second.localPosition.z, 5);

        Transform atCentre = Piece("Specimen", Vector3.zero), beside = Piece("Specimen", Vector3.zero);
        Assert.True(bar.PlaceSpecimen(atCentre, 0, 0, bar.specimenSize, Quaternion.identity));
        Assert.True(bar.PlaceSpecimen(beside, 0, 0, bar.specimenSize, Quaternion.identity));
        // The first piece takes the slot at specimenSize, so the second moves one step over, to 0.
        Assert.Equal(0, beside.localPosition.z, 5);

        bar.maxSpecimens = 1;
        // With maxSpecimens lowered to 1 while four are already placed, placement is refused and
        // the piece is never parented to the bar.
        Assert.False(bar.PlaceSpecimen(third, 0, 0, 0.3f, Quaternion.identity));
        Assert.DoesNotContain(bar.transform.Cast<Transform>(), t => t == third);
        Assert.Equal(4, bar.GetSpecimenCount());
    }

    // Observation

    [Fact]
    public void TheStationWaitsWhileANonSampleIsInItsZoneAndConvertsOnlyBlueSamples()
    {
        Transform blue = Piece("Blue", StationZone), red = Piece("Red", StationZone + new Vector3(0, 0, -0.1f));
        Transform specimen = Piece("Specimen", StationZone + new Vector3(0, 0, 0.1f));
        Run("wait 10");
        // A specimen, which is not a sample, is in the zone, so nothing converts and the blue
        // survives.
        Assert.Equal(0, game.GetObservation().GetCurrentPrefabsCount());
        Assert.True(blue != null);

        // Moving the specimen out of the zone lets the waiting blue convert, while the red is
        // never converted.
        specimen.position = new Vector3(-1, 0.02f, 1.7f);
        Run("wait 10");
        Assert.Equal(1, game.GetObservation().GetCurrentPrefabsCount());
        Assert.True(blue == null);
        Assert.True(red != null);
    }

    [Fact]
    public void StationSlotsFillAlongZAndASlotFreesWhenItsSpecimenIsTaken()
    {
        Observation station = game.GetObservation();
        Piece("Blue", StationZone);
        Piece("Blue", StationZone + new Vector3(0, 0, 0.1f));
        Run("wait 10");
        Transform[] specimens = GameObject.FindGameObjectsWithTag("Specimen").Select(s => s.transform).OrderBy(s => s.position.z).ToArray();
        Assert.Equal(2, station.GetCurrentPrefabsCount());
        // The two blues give specimens in slots along z, at -1.2 and -0.699, about 0.5 apart.
        Assert.Equal(new[] { -1.2f, -0.699f }, specimens.Select(s => (float)System.Math.Round(s.position.z, 3)));

        // Lifting the first specimen by 0.1 takes it out of its slot, and the count drops to 1.
        specimens[0].position += new Vector3(0, 0.1f, 0);
        Run("wait 1");
        Assert.Equal(1, station.GetCurrentPrefabsCount());

        Piece("Blue", StationZone);
        Run("wait 2");
        Assert.Equal(2, station.GetCurrentPrefabsCount());
        // A new blue fills the freed first slot at its exact spot.
        Assert.Contains(GameObject.FindGameObjectsWithTag("Specimen"), s => Vector3.Distance(s.transform.position, new Vector3(-3.577f, 0.2227f, -1.2f)) < 1e-4f);
    }

    // AbsorptionSystem.handleclaw and Outtake's claw

    [Fact]
    public void WithTheArmDownAHeldSpecimenKeepsTheClawClosedAndBlocksIt()
    {
        Run("press AP2", "wait 60");
        Transform specimen = Piece("Specimen", Part<AbsorptionSystem>().attachmentPoint2.position);
        // The claw takes the specimen with the arm up, AP2 again returns the arm down, and the
        // final RightBumperP2 must change nothing.
        Run("press RightBumperP2", "wait 40", "press AP2", "wait 60", "press RightBumperP2", "wait 10");

        Assert.Equal(Outtake.outtakeState.Down, Part<Outtake>().currentState);
        Assert.False(Part<Outtake>().isClawOpen);
        Assert.Same(specimen, Held(Part<AbsorptionSystem>().attachmentPoint2));
    }

    [Fact]
    public void TheRaisedArmDropsASampleAndASpecimenWithNoBarTouchedAtEjectPointTwo()
    {
        AbsorptionSystem system = Part<AbsorptionSystem>();
        Run("press RightBumper", "wait 30", "press RightBumperP2", "wait 40", "press AP2", "wait 60");
        Transform sample = Held(system.attachmentPoint2);
        Run("press RightBumperP2", "wait 20");
        Assert.True(Part<Outtake>().isClawOpen);
        Assert.Null(Held(system.attachmentPoint2));
        Near(system.ejectPoint2.position, sample.position, 0.001f);
        // A dropped piece gets gravity back and loses all its constraints.
        Assert.True(sample.GetComponent<Rigidbody>().useGravity);
        Assert.Equal(RigidbodyConstraints.None, sample.GetComponent<Rigidbody>().constraints);

        // A specimen is released the same way when no bar is touched.
        Transform specimen = Piece("Specimen", system.attachmentPoint2.position);
        Run("press RightBumperP2", "wait 40");
        Assert.Same(specimen, Held(system.attachmentPoint2));
        Run("press RightBumperP2", "wait 20");
        Assert.True(Part<Outtake>().isClawOpen);
        Assert.Null(Held(system.attachmentPoint2));
        Near(system.ejectPoint2.position, specimen.position, 0.001f);
    }

    // Absorption

    [Fact]
    public void TheRampStaysUpWhileRetractedAndTheRollerFlagsAreNeverBothOn()
    {
        Absorption intake = Part<Absorption>();
        AbsorptionSystem system = Part<AbsorptionSystem>();
        // Cuva while the slide is retracted must leave the ramp up.
        Run("press Cuva", "wait 20");
        SameRotation(Quaternion.Euler(intake.rotationUp), intake.ramp.localRotation);

        // The later of the two presses wins, so absorbing and ejecting are never both true.
        Run("press RightBumper", "press LeftBumper");
        Assert.False(system.isAbsorbingPoint1);
        Assert.True(system.isEjectingPoint1);
        Run("press RightBumper");
        Assert.True(system.isAbsorbingPoint1);
        Assert.False(system.isEjectingPoint1);
    }

    // Outtake and LiftController

    [Fact]
    public void TheSamePresetButtonReturnsTheArmDownAndTheTriggerIsIgnoredWhileDown()
    {
        Outtake outtake = Part<Outtake>();
        // With the arm down, a full trigger leaves the turning part straight.
        Run("axis RightTriggerP2 1 1", "wait 30");
        SameRotation(Quaternion.Euler(outtake.thingStraightRotation), outtake.thing.localRotation);

        // The claw is closed first; pressing XP2 twice goes to that preset and then back to Down,
        // which opens the claw and returns the sliders to 0.
        Run("press RightBumperP2", "press XP2", "wait 60", "press XP2", "wait 60");
        Assert.Equal(Outtake.outtakeState.Down, outtake.currentState);
        SameRotation(Quaternion.Euler(outtake.mainArmRotationDown), outtake.mainArm.localRotation);
        Assert.True(outtake.isClawOpen);
        Assert.All(Part<LiftController>().sliders, s => Assert.Equal(0, s.localPosition.z, 4));
    }

    [Fact]
    public void TheLiftIsClampedBetweenZeroAndItsMaxDistance()
    {
        LiftController lift = Part<LiftController>();
        // A request beyond the range ends at maxDistance, shown as z = -maxDistance, and a
        // negative request ends at 0.
        lift.MoveLiftSmooth(1f);
        Run("wait 30");
        Assert.All(lift.sliders, s => Assert.Equal(-lift.maxDistance, s.localPosition.z, 4));

        lift.MoveLiftSmooth(-1f);
        Run("wait 30");
        Assert.All(lift.sliders, s => Assert.Equal(0, s.localPosition.z, 4));
    }

    // PrefabPlacer

    [Fact]
    public void RandomPiecesNeverOverlapAndAResetRemovesStraySamples()
    {
        PrefabPlacer placer = game.GetPrefabPlacer();
        // A 0.5 by 0.5 area with 8 of each preset is crowded, so placement has to skip spots
        // rather than overlap.
        placer.placementArea.size = new Vector3(0.5f, 0, 0.5f);
        placer.prefabPresets.ForEach(preset => preset.count = 8);
        // The stray red lies outside the rectangle and must be removed by the reset.
        Transform stray = Piece("Red", new Vector3(-0.5f, 0.019f, 1.6f));
        Run("press R", "wait 1");

        Assert.True(stray == null);
        Vector3[] placed = GameObject.FindGameObjectsWithTag("Sample").Select(s => s.transform.position).Where(p => p.x > -2f).ToArray();
        // Between 9 and 24 pieces are expected, as crowding may leave some out.
        Assert.InRange(placed.Length, 9, 24);
        for (int i = 0; i < placed.Length; i++)
            for (int j = i + 1; j < placed.Length; j++)
                Assert.True(Mathf.Abs(placed[i].x - placed[j].x) > 0.1f || Mathf.Abs(placed[i].z - placed[j].z) > 0.1f);
    }

    // CameraController and OmniWheelMovement

    [Fact]
    public void TheCameraFindsTheNewRobotAfterAReset()
    {
        Run("hold W 30", "wait 40", "press R", "wait 100");
        // After the reset and 100 steps, the camera must have found the new robot at the spawn.
        LooksAt(GameObject.Find("Main Camera").transform, FieldScene.SpawnPosition);
    }

    [Fact]
    public void WithFieldCentricOffTheRobotDrivesAlongItsOwnForward()
    {
        OmniWheelMovement drive = Part<OmniWheelMovement>();
        // With field-centric driving off, W follows the robot's own forward, world +z at spawn,
        // and x stays unchanged.
        drive.useFieldCentric = false;
        Run("hold W 20", "wait 40");
        Assert.Equal(FieldScene.SpawnPosition.x, Robot.transform.position.x, 3);
        Assert.True(Robot.transform.position.z > FieldScene.SpawnPosition.z + 0.2f);

        Run("axis verticalDpad -1 60");
        // The dpad speed rule then applies along z.
        Assert.InRange(Robot.GetComponent<Rigidbody>().linearVelocity.z, 1f, drive.dpadSpeedMultiplier * drive.maxSpeed + 0.1f);
    }
}
