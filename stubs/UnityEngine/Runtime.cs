// Stand-in for the game engine, not the engine: input, cursor, log, time, yield instructions and the
// inspector attributes the scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A,
        D,
        E,
        Escape,
        Q,
        R,
        S,
        W,
    }

    /// <summary>Holds what the host sets for the coming frame: buttons and keys pressed in it, keys held, axes.</summary>
    public static class Input
    {
        static readonly HashSet<string> pressed = new HashSet<string>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key) || GetKeyDown(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key.ToString());
        public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;

        // The host's part.
        public static void Press(string buttonOrKey) => pressed.Add(buttonOrKey);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static void SetKeyHeld(KeyCode key, bool isHeld)
        {
            if (isHeld) held.Add(key);
            else held.Remove(key);
        }

        internal static void EndFrame() => pressed.Clear();

        internal static void Clear()
        {
            pressed.Clear();
            held.Clear();
            axes.Clear();
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, which a test redirects to read the message; Unity sends it to
        /// its own console and log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        internal const float Step = 0.02f;

        /// <summary>
        /// Fixed at 0.02 seconds, the same as fixedDeltaTime, where Unity's deltaTime follows the
        /// real frame time.
        /// </summary>
        public static float deltaTime => Step;
        public static float fixedDeltaTime => Step;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    /// <summary>AddComponent adds the named component first when the object has none.</summary>
    public class RequireComponent : Attribute
    {
        internal readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }
}
