// Stand-in for UnityEngine's input, events and value types: Input, KeyCode, Event, Vector3,
// Quaternion, Color, Color32 and Camera. Press and mouse setting are the stand-in's own calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The values are positions in this list, not Unity's key codes (Return is 13 in Unity), so
    /// casts between KeyCode and int differ.
    /// </summary>
    public enum KeyCode
    {
        None, Return, Tab, Space, UpArrow, DownArrow, LeftArrow, RightArrow, LeftControl, LeftShift,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public enum EventType { KeyDown, Repaint }

    public class Event
    {
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
    }

    public static class Input
    {
        static readonly List<(KeyCode key, char typed)> pending = new List<(KeyCode, char)>();
        internal static List<KeyCode> keysDown = new List<KeyCode>(), keysUp = new List<KeyCode>();
        public static Vector3 mousePosition { get; private set; }

        // Stand-in's own calls: a key goes down in the next frame and up in the one after; a typed
        // character goes to the focused input field.
        public static void Press(KeyCode key, char typed = '\0') => pending.Add((key, typed));

        public static void Press(char typed) => Press(KeyFor(typed), typed);

        public static void SetMousePosition(float x, float y) => mousePosition = new Vector3(x, y, 0);

        public static KeyCode KeyFor(char c)
        {
            if (char.IsAsciiLetter(c)) return KeyCode.A + (char.ToUpperInvariant(c) - 'A');
            if (char.IsAsciiDigit(c)) return KeyCode.Alpha0 + (c - '0');
            return c == ' ' ? KeyCode.Space : KeyCode.None;
        }

        internal static char[] NextFrame()
        {
            keysUp = keysDown;
            keysDown = pending.Select(p => p.key).Where(k => k != KeyCode.None).ToList();
            char[] typed = pending.Where(p => p.typed != '\0').Select(p => p.typed).ToArray();
            pending.Clear();
            return typed;
        }

        internal static void Reset()
        {
            pending.Clear();
            keysDown = new List<KeyCode>();
            keysUp = new List<KeyCode>();
            mousePosition = default;
        }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        /// <summary>
        /// Only these three names are known here, and any other gives false, whereas Unity accepts
        /// every key name and throws an ArgumentException for an unknown one.
        /// </summary>
        public static bool GetKeyDown(string name) => name switch
        {
            "right" => GetKeyDown(KeyCode.RightArrow),
            "left" => GetKeyDown(KeyCode.LeftArrow),
            "return" => GetKeyDown(KeyCode.Return),
            _ => false
        };
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
        public static Color white => new Color(1, 1, 1);
        public static Color green => new Color(0, 1, 0);
        public static Color black => new Color(0, 0, 0);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    // An orthographic camera of size 5 on a 1920x1080 screen.
    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 at = transform.localPosition;
            return new Vector3(at.x + (position.x - 960f) * 5f / 540f, at.y + (position.y - 540f) * 5f / 540f, position.z);
        }
    }
}
