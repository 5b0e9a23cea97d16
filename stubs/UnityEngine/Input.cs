// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase, KeyCode): one finger (touch 0) that also
// drives the mouse (button 0), and key presses, fed by the player and tests:
//   Input.Touch(pos)   finger down at pos (Began)          Input.Drag(pos)  finger moves to pos (Moved)
//   Input.Release()    finger up (Ended)                   Input.PressKey(KeyCode.Escape)  GetKeyDown for one frame
// Each fed event is seen by the game for one whole frame: the first is shown in the next frame, later ones given
// before that frame has run wait for the following frames, one a frame. Input.EndFrame (the engine calls it at the
// end of each frame) turns Began/Moved into Stationary, drops an Ended touch, and shows the next waiting event.
// Engine.Reset forgets the finger, the keys and the waiting events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private enum Kind { Touch, Drag, Release, Key }
        private struct Event { public Kind kind; public Vector2 pos; public KeyCode key; }

        private static bool down;            // a finger is on the screen (or Ended this frame)
        private static Touch touch;          // kept after the finger is up: the mouse stays where it was
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly Queue<Event> waiting = new Queue<Event>();
        private static bool shownThisFrame;  // an event was applied since the last EndFrame

        static Input()
        {
            Engine.Resetting += () =>
            {
                down = false; touch = default(Touch);
                keysDown.Clear(); waiting.Clear(); shownThisFrame = false;
            };
        }

        // ---- stand-in feed ----

        public static void Touch(Vector2 screenPos) { Feed(new Event { kind = Kind.Touch, pos = screenPos }); }
        public static void Drag(Vector2 screenPos) { Feed(new Event { kind = Kind.Drag, pos = screenPos }); }
        public static void Release() { Feed(new Event { kind = Kind.Release }); }
        public static void PressKey(KeyCode key) { Feed(new Event { kind = Kind.Key, key = key }); }

        /// End of a frame: Began/Moved become Stationary, Ended goes away, key presses end; then the next waiting event.
        public static void EndFrame()
        {
            keysDown.Clear();
            if (down)
            {
                if (touch.phase == TouchPhase.Ended) down = false;
                else touch.phase = TouchPhase.Stationary;
            }
            shownThisFrame = false;
            if (waiting.Count > 0) Apply(waiting.Dequeue());
        }

        private static void Feed(Event e)
        {
            if (shownThisFrame || waiting.Count > 0) waiting.Enqueue(e);
            else Apply(e);
        }

        private static void Apply(Event e)
        {
            shownThisFrame = true;
            switch (e.kind)
            {
                case Kind.Key:
                    keysDown.Add(e.key);
                    break;
                case Kind.Touch:
                    down = true;
                    touch = new Touch { position = e.pos, phase = TouchPhase.Began };
                    break;
                case Kind.Drag:
                    if (!down || touch.phase == TouchPhase.Ended) { Apply(new Event { kind = Kind.Touch, pos = e.pos }); break; }
                    touch.phase = e.pos == touch.position ? TouchPhase.Stationary : TouchPhase.Moved;
                    touch.position = e.pos;
                    break;
                case Kind.Release:
                    if (!down || touch.phase == TouchPhase.Ended) break;
                    touch.phase = TouchPhase.Ended;
                    break;
            }
        }

        // ---- engine side ----

        public static int touchCount => down ? 1 : 0;

        public static Touch GetTouch(int index)
        {
            if (index != 0 || !down) throw new ArgumentException("Index out of bounds.");
            return touch;
        }

        /// The finger's last position (pixels, z = 0).
        public static Vector3 mousePosition => new Vector3(touch.position.x, touch.position.y, 0f);

        public static bool GetMouseButton(int button) =>
            button == 0 && down && touch.phase != TouchPhase.Ended;
        public static bool GetMouseButtonDown(int button) => button == 0 && down && touch.phase == TouchPhase.Began;
        public static bool GetMouseButtonUp(int button) => button == 0 && down && touch.phase == TouchPhase.Ended;

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }
}
