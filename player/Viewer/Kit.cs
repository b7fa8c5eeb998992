// What the viewer's scene set-ups build from: uGUI objects and buttons wired as a scene file wires
// them, blockout boxes, and the assets a scene would reference under Assets/Viewer.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player.Viewer
{
    internal static class Kit
    {
        /// <summary>A UI object (with a RectTransform) under its parent.</summary>
        internal static GameObject Ui(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        internal static T Ui<T>(string name, Transform parent) where T : Component => Ui(name, parent).AddComponent<T>();

        internal static TextMeshProUGUI Label(string name, Transform parent, string text = "")
        {
            var label = Ui<TextMeshProUGUI>(name, parent);
            label.text = text;
            return label;
        }

        /// <summary>A button with its caption (a "Label" child), its click wired to the given methods of components.</summary>
        internal static Button Button(string name, Transform parent, string caption, params UnityAction[] calls)
        {
            var button = Ui<Button>(name, parent);
            Label("Label", button.transform, caption);
            foreach (UnityAction call in calls) Ugui.Wire(button.onClick, call);
            return button;
        }

        /// <summary>A button whose click calls a method with the argument set in the Inspector.</summary>
        internal static Button Button<T>(string name, Transform parent, string caption, UnityAction<T> call, T argument)
        {
            Button button = Button(name, parent, caption);
            Ugui.Wire(button.onClick, call, argument);
            return button;
        }

        internal static TMP_InputField Input(string name, Transform parent) => Ui<TMP_InputField>(name, parent);

        /// <summary>A solid box of the given size: a cube mesh with its collider, tagged as the scene tags it.</summary>
        internal static MeshRenderer Box(string name, Transform parent, Vector3 position, Vector3 size, Material material, string tag = "Untagged")
        {
            GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = name;
            box.tag = tag;
            box.transform.SetParent(parent, false);
            box.transform.localPosition = position;
            box.transform.localScale = size;
            var renderer = box.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }

        internal static Material Material(string name, Color colour, string texture = null)
        {
            var material = new Material(AssetFiles.Load<Shader>("Viewer/Shaders/Lit")) { name = name, color = colour };
            if (texture is not null) material.mainTexture = Texture(texture);
            return material;
        }

        internal static Texture2D Texture(string path) => AssetFiles.Load<Texture2D>("Viewer/" + path);

        internal static Sprite Sprite(string path)
        {
            Texture2D texture = Texture(path);
            Sprite sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = texture.name;
            return sprite;
        }

        internal static AudioClip Clip(string name) => AssetFiles.Load<AudioClip>("Viewer/Audio/" + name);

        internal static AudioSource Source(GameObject owner, string clip = null)
        {
            var source = owner.AddComponent<AudioSource>();
            source.playOnAwake = false;
            if (clip is not null) source.clip = Clip(clip);
            return source;
        }
    }
}
