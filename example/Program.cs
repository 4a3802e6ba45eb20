/*
 * Drives the scene from the console: it builds the field, runs two frames, then reads one command
 * a line until input ends or a line is quit. Run turns a command into input that is set for a
 * count of frames and cleared after them; for a bad command it returns an error line without
 * running any frame. Main prints Status after each command that ran. Status finds the robot copy,
 * the GameManager and the camera in the scene and reads the intake's private flags by name through
 * Inspector.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: does the engine's part. It builds the scene, runs frames, takes one typed command a line
/// on standard input and prints what the robot and the field now show.
/// </summary>
public static class Program
{
    static readonly string[] Buttons = { "Extendo", "Cuva", "RightBumper", "LeftBumper", "YP2", "AP2", "XP2", "RightBumperP2" };
    /// <summary>
    /// Press accepts these buttons or any KeyCode name, hold takes KeyCode names only, and axis
    /// takes only these axes.
    /// </summary>
    static readonly string[] Axes = { "vertical", "horizontal", "rotation", "verticalDpad", "horizontalDpad", "LeftTrigger", "RightTrigger", "RightTriggerP2" };
    const string Help = "commands: press NAME | hold KEY FRAMES | axis NAME VALUE FRAMES | wait FRAMES | quit";

    public static void Main()
    {
        FieldScene.Build();
        // The robot spawns in the first frame and its scripts start in the second.
        Frames(2);
        Console.WriteLine(Help);
        Console.WriteLine(Status());
        for (string line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
            Console.WriteLine(Run(line) ?? Status());
    }

    /// <summary>Runs one typed command; returns a one-line error, or null when the frames ran.</summary>
    public static string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A missing second word becomes empty, which names no KeyCode, so the guards below report
        // it as unknown.
        string name = words.ElementAtOrDefault(1) ?? "";
        bool isKey = Enum.IsDefined(typeof(KeyCode), name);
        switch (words.ElementAtOrDefault(0))
        {
            case "press" when Buttons.Contains(name) || isKey:
                Input.Press(name);
                Frames(1);
                return null;
            case "press":
                return $"error: unknown button or key '{name}' (buttons: {string.Join(", ", Buttons)}; keys: {string.Join(", ", Enum.GetNames<KeyCode>())})";
            // An unknown key is reported before the count is checked, so 'hold X 5' with no key
            // named X gives the key error.
            case "hold" when !isKey:
                return $"error: unknown key '{name}' (keys: {string.Join(", ", Enum.GetNames<KeyCode>())})";
            case "hold" when Count(words, 2) is int frames:
                KeyCode key = Enum.Parse<KeyCode>(name);
                // For 'hold KEY 30' the key is held through all 30 frames and released after them;
                // no frame runs after the release until the next command.
                Input.Press(name);
                Input.SetKeyHeld(key, true);
                Frames(frames);
                Input.SetKeyHeld(key, false);
                return null;
            case "axis" when !Axes.Contains(name):
                return $"error: unknown axis '{name}' (axes: {string.Join(", ", Axes)})";
            // The invariant culture makes '0.5' parse in any locale; 'axis vertical 0.5 10' sets
            // the axis for ten frames, then back to 0, not to its earlier value.
            case "axis" when float.TryParse(words.ElementAtOrDefault(2), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
                && Count(words, 3) is int frames:
                Input.SetAxis(name, value);
                Frames(frames);
                Input.SetAxis(name, 0);
                return null;
            case "wait" when Count(words, 1) is int frames:
                Frames(frames);
                return null;
            // Reached only when a guard above failed on a missing, non-numeric, zero or negative
            // count, or on an axis value that doesn't parse.
            case "hold" or "axis" or "wait":
                return "error: a number is missing or wrong; " + Help;
            default:
                return $"error: unknown command '{line.Trim()}'; " + Help;
        }
    }

    static int? Count(string[] words, int index) => int.TryParse(words.ElementAtOrDefault(index), out int frames) && frames > 0 ? frames : null;

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame();
    }

    /// <summary>What the player would see: the robot, its mechanisms, the pieces, the bar, the station, the camera.</summary>
    public static string Status()
    {
        // Copies are named after the prefab plus (Clone); before the robot spawns this is null and
        // Status shows no robot.
        GameObject robot = GameObject.Find("Robot(Clone)");
        GameManager game = UnityEngine.Object.FindObjectsOfType<GameManager>()[0];
        Transform camera = GameObject.Find("Main Camera").transform;
        string shared = $"field: {GameObject.FindGameObjectsWithTag("Sample").Length} samples, {GameObject.FindGameObjectsWithTag("Specimen").Length} specimens"
            + $" | bar: {game.GetBaraManager().GetSpecimenCount()} specimens | station: {game.GetObservation().GetCurrentPrefabsCount()} held"
            + $"\ncamera looks {camera.rotation * Vector3.forward} | cursor {(Cursor.lockState == CursorLockMode.Locked ? "locked" : "free")}, {(Cursor.visible ? "shown" : "hidden")}";
        if (robot == null) return "no robot\n" + shared;

        Absorption intake = robot.GetComponent<Absorption>();
        AbsorptionSystem system = robot.GetComponentInChildren<AbsorptionSystem>();
        Outtake outtake = robot.GetComponent<Outtake>();
        // If both roller flags are set, backward wins and shows as in.
        string rollers = Inspector.Get<bool>(intake, "isRotatingBackward") ? "in" : Inspector.Get<bool>(intake, "isRotatingForward") ? "out" : "stopped";
        return FormattableString.Invariant(
            $"robot at {robot.transform.position} heading {robot.transform.rotation.eulerAngles.y:F1}\n")
            + FormattableString.Invariant($"intake {(intake.isExtended ? "out" : "in")} (slide {intake.abs.localPosition.x:F3}), ramp {intake.ramp.localRotation.eulerAngles.x:F0}, rollers {rollers}")
            + $", absorbing {system.isAbsorbingPoint1}, ejecting {system.isEjectingPoint1}\n"
            + $"arm {outtake.currentState}, claw {(outtake.isClawOpen ? "open" : "closed")}, point 1: {Held(system.attachmentPoint1)}, point 2: {Held(system.attachmentPoint2)}"
            + $", bar touched: {(system.baraDetector.GetCurrentBara() == null ? "none" : system.baraDetector.GetCurrentBara().name)}"
            + $", lift {string.Join(" ", robot.GetComponent<LiftController>().sliders.Select(s => (0 - s.localPosition.z).ToString("F3", CultureInfo.InvariantCulture)))}\n"
            + shared;
    }

    /// <summary>
    /// A point shows the name of its first child, or empty when it has none.
    /// </summary>
    static string Held(Transform point) => point.Cast<Transform>().FirstOrDefault()?.name ?? "empty";
}
