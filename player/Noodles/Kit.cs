// The noodle scenes' building blocks: objects, blockout boxes, the placeholder clips, textures and
// materials under Assets/Noodles, the uGUI widgets and the values a scene file gives the project's
// doors.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player.Noodles
{
    internal static class Kit
    {
        internal const int IgnoreRaycast = 2;

        /// <summary>A blockout box: a box collider of that size.</summary>
        internal static GameObject Box(string name, Transform parent, Vector3 localPosition, Vector3 size, Vector3 localEuler = default)
        {
            GameObject go = Node(name, parent, localPosition, localEuler);
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        internal static AudioClip Clip(string name) => AssetFiles.Load<AudioClip>("Noodles/Audio/" + name);

        internal static List<AudioClip> Clips(params string[] names) => new List<string>(names).ConvertAll(Clip);

        internal static Texture2D Texture(string name) => AssetFiles.Load<Texture2D>("Noodles/Textures/" + name);

        internal static Material Material(string name, Color color)
        {
            var material = new Material(AssetFiles.Load<Shader>("Noodles/Shaders/Lit")) { name = name };
            material.color = color;
            return material;
        }

        /// <summary>An AudioSource as a scene sets one: the clip, looping or not, started on enable or not.</summary>
        internal static AudioSource Source(GameObject go, string clip = null, bool loop = false, bool playOnAwake = false, float volume = 1f)
        {
            var source = go.AddComponent<AudioSource>();
            source.clip = clip is null ? null : Clip(clip);
            source.loop = loop;
            source.playOnAwake = playOnAwake;
            source.volume = volume;
            return source;
        }

        internal static Renderer Shape(GameObject go, Material material)
        {
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }

        /// <summary>
        /// A Door on the hinge (or slide) object, with the values a scene file holds for the fields it
        /// leaves empty: no colliders listed (the children's are used), an empty curve (ease in-out),
        /// and the clip lists.
        /// </summary>
        internal static Door Door(GameObject hinge, Vector3 openEuler, Vector3 openPosition = default, string open = null, string close = null)
        {
            var door = hinge.AddComponent<Door>();
            door.interactColliders = new List<Collider>();
            door.openCurve = new AnimationCurve();
            door.openClips = open is null ? new List<AudioClip>() : Clips(open);
            door.closeClips = close is null ? new List<AudioClip>() : Clips(close);
            door.rot2Euler = openEuler;
            door.pos2 = openPosition;
            return door;
        }

        // ---- uGUI ----

        internal static GameObject Ui(string name, Transform parent, Vector2 position)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent) go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).anchoredPosition = position;
            return go;
        }

        internal static TextMeshProUGUI Text(string name, Transform parent, Vector2 position, string text = "")
        {
            var label = Ui(name, parent, position).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>A label that TranslatedText fills with the key's text.</summary>
        internal static TextMeshProUGUI Label(string name, Transform parent, Vector2 position, string key)
        {
            TextMeshProUGUI label = Text(name, parent, position);
            label.gameObject.AddComponent<TranslatedText>().key = key;
            return label;
        }

        /// <summary>A Button with a translated label, its click wired to a method as the scene wires it.</summary>
        internal static Button Button(string name, Transform parent, Vector2 position, string key, UnityAction onClick)
        {
            GameObject go = Ui(name, parent, position);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            Ugui.Wire(button.onClick, onClick);
            Label("Label", go.transform, Vector2.zero, key);
            return button;
        }

        internal static Slider Slider(string name, Transform parent, Vector2 position, float min, float max, float value, UnityAction<float> onChange)
        {
            var slider = Ui(name, parent, position).AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            Ugui.Wire(slider.onValueChanged, onChange);
            return slider;
        }

        internal static TMP_Dropdown Dropdown(string name, Transform parent, Vector2 position, UnityAction<int> onChange)
        {
            var dropdown = Ui(name, parent, position).AddComponent<TMP_Dropdown>();
            Ugui.Wire(dropdown.onValueChanged, onChange);
            return dropdown;
        }
    }
}
