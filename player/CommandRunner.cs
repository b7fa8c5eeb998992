// The player's commands (see DESIGN.md): each runs the frames it needs at 1/60 s and prints what it
// shows. The tests drive the programs through this same runner.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// Turns one text command at a time into fed input and whole 1/60 s frames on the static
    /// Runtime. Each input command advances at least one frame, so the game reads the input before
    /// the next line. Finished stops every frame loop here, Aim's included.
    /// </summary>
    public sealed class CommandRunner
    {
        public const float FrameSeconds = 1f / 60f;
        private readonly TextWriter _output;
        private bool _quit;

        public CommandRunner(TextWriter output)
        {
            _output = output;
            // Runtime.Output is assigned through the type, so constructing a second runner moves
            // the shared output to that runner's writer.
            Runtime.Output = output;
        }

        public bool Finished => _quit || Runtime.QuitRequested;

        /// <summary>Registers the named program's scenes and loads the first; false for an unknown program.</summary>
        public bool Start(string program)
        {
            Runtime.Reset();
            Runtime.ProductName = program;
            string first;
            switch (program)
            {
                case "lighthouse": first = Programs.Lighthouse(); break;
                case "noodles": first = Programs.Noodles(); break;
                case "viewer": first = Programs.Viewer(); break;
                default: return false;
            }
            Runtime.LoadScene(first);
            Frames(1);
            return true;
        }

        public void Frames(int count)
        {
            // A count of zero or less runs no frame, and the loop stops part-way through the count
            // once Finished turns true.
            for (int i = 0; i < count && !Finished; i++) Runtime.Step(FrameSeconds);
        }

        public void Run(string line)
        {
            // Splits only on spaces and drops empty entries, so "key   W" gives ["key", "W"]. A
            // blank line does nothing, and so does a line whose first word starts with #.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith('#')) return;
            // Only these three exceptions become a "verb: message" line. A missing argument throws
            // IndexOutOfRangeException at args[0], a bad number throws FormatException, and an
            // unknown key or button throws ArgumentException. Any other exception reaches the
            // caller.
            try { Execute(words[0], words.Skip(1).ToArray()); }
            catch (Exception exception) when (exception is ArgumentException or FormatException or IndexOutOfRangeException)
            {
                _output.WriteLine($"{words[0]}: {exception.Message}");
            }
        }

        private void Execute(string verb, string[] args)
        {
            switch (verb)
            {
                // Seconds are rounded to whole frames, with at least one: wait 0.5 gives 0.5 /
                // (1/60) = 30 frames, and wait 0 or wait 0.001 gives 1.
                case "wait": Frames(Math.Max(1, (int)Math.Round(Number(args[0]) / FrameSeconds))); break;
                // Press and release each get their own frame, so key takes two frames; hold and
                // release split the same work into one frame each.
                case "key": InputFeed.Press(Key(args[0])); Frames(1); InputFeed.Release(Key(args[0])); Frames(1); break;
                case "hold": InputFeed.Press(Key(args[0])); Frames(1); break;
                case "release": InputFeed.Release(Key(args[0])); Frames(1); break;
                // mouse hands a movement to InputFeed.MoveMouse, the same call Aim uses for its
                // look deltas, while pointer goes to SetPointer.
                case "mouse": InputFeed.MoveMouse(new Vector2(Number(args[0]), Number(args[1]))); Frames(1); break;
                case "scroll": InputFeed.Scroll(new Vector2(0f, Number(args[0]))); Frames(1); break;
                case "pointer": InputFeed.SetPointer(new Vector2(Number(args[0]), Number(args[1]))); Frames(1); break;
                // With no argument, Button gives "leftButton"; click takes two frames, like key.
                case "click": InputFeed.Press(Button(args)); Frames(1); InputFeed.Release(Button(args)); Frames(1); break;
                case "press": InputFeed.Press(Button(args)); Frames(1); break;
                case "lift": InputFeed.Release(Button(args)); Frames(1); break;
                case "aim": Aim(string.Join(' ', args)); break;
                // The || tries UiToolkit first and asks Ugui only when UiToolkit returns false. A
                // frame runs whether or not a button was found.
                case "button": _output.WriteLine(UiToolkit.Click(args[0]) || Ugui.Click(args[0]) ? $"clicked {args[0]}" : $"button: no button named '{args[0]}'"); Frames(1); break;
                // The field is the first word and the text is the rest, rejoined with single
                // spaces, so runs of spaces inside the text collapse to one.
                case "type": _output.WriteLine(Ugui.Type(args[0], string.Join(' ', args.Skip(1))) ? $"typed into {args[0]}" : $"type: no field named '{args[0]}'"); Frames(1); break;
                case "pick": _output.WriteLine(FileDialog.Pick(string.Join(' ', args)) ? $"picked {string.Join(' ', args)}" : "pick: no file dialog is open, or no such file"); Frames(1); break;
                case "cancel": _output.WriteLine(FileDialog.Cancel() ? "cancelled the file dialog" : "cancel: no file dialog is open"); Frames(1); break;
                case "show": Show(); break;
                case "inspect": Inspect(args); break;
                // No frame runs here. Finished is now true, so later Frames calls do nothing.
                case "quit": _quit = true; break;
                default: _output.WriteLine($"unknown command: {verb}"); break;
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
        private static string Key(string name) => InputFeed.IsKey(name) ? name : throw new ArgumentException($"no key named '{name}'");
        private static string Button(string[] args) => (args.Length > 0 ? args[0] : "left") switch
        {
            "left" => "leftButton",
            "right" => "rightButton",
            var other => throw new ArgumentException($"no mouse button named '{other}'"),
        };

        /// <summary>
        /// Turns the view to an object through the game's own look code: it feeds mouse deltas, watches
        /// how far the main camera turns for them and corrects, a frame at a time.
        /// </summary>
        private void Aim(string objectName)
        {
            // GameObject.Find sees only active objects, unlike Inspect, which includes inactive
            // ones.
            GameObject target = GameObject.Find(objectName);
            if (!target || !Camera.main)
            {
                _output.WriteLine($"aim: no {(target ? "main camera" : $"object named '{objectName}'")}");
                return;
            }
            // When the object has a renderer, the aim goes to its bounds centre; otherwise it goes
            // to the transform's position.
            Vector3 point = target.GetComponent<Renderer>() is { } renderer ? renderer.bounds.center : target.transform.position;
            // Gain is degrees turned per unit of mouse delta. The 0.1 is only a first guess and is
            // measured afresh after each batch.
            Vector2 gain = new(0.1f, 0.1f);
            // frame also counts the frames stepped inside each batch, so 240 caps the frames
            // stepped, not the number of corrections.
            for (int frame = 0; frame < 240 && !Finished; frame++)
            {
                Vector2 error = AimError(point);
                // The stop test uses the combined error: a yaw of 0.3 and a pitch of 0.3 give 0.42
                // degrees and end the loop.
                if (error.magnitude < 0.5f) break;
                // Example: 30 degrees of yaw at gain 0.1 asks for 300 units. Anything beyond ±400
                // units is cut off.
                Vector2 delta = new(Mathf.Clamp(error.x / gain.x, -400f, 400f), Mathf.Clamp(error.y / gain.y, -400f, 400f));
                Vector2 facing = Facing();
                // Fed at about 5 degrees a frame, as a hand turns: a quicker turn tears a held object off its joint.
                int frames = Mathf.Max(1, Mathf.CeilToInt((Mathf.Abs(delta.x * gain.x) + Mathf.Abs(delta.y * gain.y)) / 5f));
                for (int part = 0; part < frames && !Finished; part++, frame++)
                {
                    // With 300 units at gain 0.1 the turn is 30 degrees, so frames = ceil(30 / 5)
                    // = 6, and each frame feeds 50 units.
                    InputFeed.MoveMouse(delta / frames);
                    Frames(1);
                }
                // How far the view itself turned: unlike the change of the error, it does not mix yaw into pitch.
                Vector2 turned = new(Mathf.DeltaAngle(facing.x, Facing().x), Facing().y - facing.y);
                // Gain changes only when the batch exceeded one unit and the view moved more than
                // 0.01 degrees. The sign is kept, so an inverted axis yields a negative gain and
                // the next delta flips direction. Example: 300 units that turned the view 24
                // degrees give a gain of 0.08.
                if (Mathf.Abs(delta.x) > 1f && Mathf.Abs(turned.x) > 0.01f) gain.x = Mathf.Abs(turned.x / delta.x) * Mathf.Sign(turned.x * delta.x);
                if (Mathf.Abs(delta.y) > 1f && Mathf.Abs(turned.y) > 0.01f) gain.y = Mathf.Abs(turned.y / delta.y) * Mathf.Sign(turned.y * delta.y);
            }
            Frames(1);
            // This line prints whether the error fell under 0.5 degrees or the frame budget or
            // Finished ended the loop.
            _output.WriteLine($"aimed at {objectName}");
        }

        /// <summary>The main camera's yaw and pitch, in degrees; pitch is positive upward.</summary>
        private static Vector2 Facing()
        {
            Vector3 forward = Camera.main.transform.forward, up = Camera.main.transform.up;
            // The heading: forward's level part, or up's when the view looks straight down or up.
            Vector3 heading = forward * up.y - up * forward.y;
            // heading has no vertical part, since its y is forward.y·up.y − up.y·forward.y = 0, so
            // Atan2 of x and z gives the yaw. The clamp keeps Asin's input within ±1 when rounding
            // pushes forward.y past it.
            return new Vector2(Mathf.Atan2(heading.x, heading.z) * Mathf.Rad2Deg, (float)Math.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg);
        }

        /// <summary>Yaw and pitch, in degrees, from the main camera's forward to the point; pitch is positive upward.</summary>
        private static Vector2 AimError(Vector3 point)
        {
            Transform view = Camera.main.transform;
            // The offset is expressed in the camera's own axes. A point dead ahead becomes (0, 0,
            // d) and gives a yaw and pitch of 0; a point straight behind gives a yaw of ±180.
            Vector3 local = view.InverseTransformDirection(point - view.position);
            float yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            float pitch = Mathf.Atan2(local.y, new Vector2(local.x, local.z).magnitude) * Mathf.Rad2Deg;
            return new Vector2(yaw, pitch);
        }

        private void Show()
        {
            Scene scene = SceneManager.GetActiveScene();
            _output.WriteLine($"scene: {scene.name}");
            _output.WriteLine($"cursor: {Cursor.lockState}{(Cursor.visible ? ", visible" : ", hidden")}");
            foreach (string text in Texts.Shown()) _output.WriteLine($"text: {text}");
        }

        private void Inspect(string[] words)
        {
            // The object's name is the longest leading run of words that names one; the rest names the component.
            GameObject[] objects = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include);
            // Example: "Door panel BoxCollider" first tries all three words as a name, then "Door
            // panel", which matches, so "BoxCollider" names the component. One word is always kept
            // as the name even when nothing matches, so the not-found message names it. With no
            // words at all, the name is empty.
            int count = words.Length;
            while (count > 1 && !objects.Any(go => go.name == string.Join(' ', words.Take(count)))) count--;
            string objectName = string.Join(' ', words.Take(count));
            string componentName = count < words.Length ? string.Join(' ', words.Skip(count)) : null;
            GameObject target = objects.FirstOrDefault(go => go.name == objectName);
            if (!target)
            {
                _output.WriteLine($"inspect: no object named '{objectName}'");
                return;
            }
            Component[] components = target.GetComponents<Component>();
            if (componentName is null)
            {
                // Without a component name, the line shows only the object's activity and the type
                // names of all its components.
                _output.WriteLine($"{target.name} ({(target.activeInHierarchy ? "active" : "inactive")}): {string.Join(", ", components.Select(c => c.GetType().Name))}");
                return;
            }
            // Matching uses the short type name and is case-sensitive; when two components share a
            // type, the first is shown.
            Component component = components.FirstOrDefault(c => c.GetType().Name == componentName);
            if (!component)
            {
                _output.WriteLine($"inspect: {objectName} has no {componentName}");
                return;
            }
            const BindingFlags Public = BindingFlags.Instance | BindingFlags.Public;
            foreach (FieldInfo field in component.GetType().GetFields(Public))
                _output.WriteLine($"{field.Name} = {Describe(field.GetValue(component))}");
            foreach (PropertyInfo property in component.GetType().GetProperties(Public))
            {
                // material, materials and mesh are skipped: reading them makes the object its own copy.
                if (property.GetIndexParameters().Length > 0 || property.DeclaringType == typeof(Object) || property.Name is "material" or "materials" or "mesh") continue;
                object value;
                try { value = property.GetValue(component); }
                catch (TargetInvocationException) { continue; }
                _output.WriteLine($"{property.Name} = {Describe(value)}");
            }
        }

        /// <summary>
        /// Unity objects print their name, or "null" once Unity's bool test reports them destroyed.
        /// Floats use the invariant culture. A collection prints its items recursively in brackets,
        /// with strings excluded because they are enumerable too. Anything else goes through
        /// Convert.ToString.
        /// </summary>
        private static string Describe(object value) => value switch
        {
            null => "null",
            Object o => o ? o.name : "null",
            float f => f.ToString(CultureInfo.InvariantCulture),
            System.Collections.IEnumerable list and not string => $"[{string.Join(", ", list.Cast<object>().Select(Describe))}]",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };
    }
}
