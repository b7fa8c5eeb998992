// Stand-in for the Unity engine: the host's side of uGUI. The player and the tests click (with the
// pointer's enter and exit) and type on UI objects by name, read the texts shown, and wire listeners
// as a scene file does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class Ugui
    {
        static Ugui() => Runtime.Resetting += () => PointerOverUI = false;

        /// <summary>What EventSystem.IsPointerOverGameObject answers.</summary>
        public static bool PointerOverUI { get; set; }

        /// <summary>Enter, click and exit on the named object, as a pointer does; false when nothing clickable has that name.</summary>
        public static bool Click(string objectName)
        {
            GameObject target = Find(objectName, go => Handlers<IPointerClickHandler>(go).Any());
            if (target is null) return false;
            var data = new PointerEventData(EventSystem.current);
            Deliver<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            Deliver<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            Deliver<IPointerExitHandler>(target, h => h.OnPointerExit(data));
            return true;
        }

        /// <summary>
        /// Sets the TMP_InputField on the named object, raising onValueChanged; a TMP_Dropdown takes an
        /// index and a Slider a number in the same way. False when nothing there takes input.
        /// </summary>
        public static bool Type(string objectName, string text)
        {
            GameObject target = Find(objectName, go => Editable(go) is not null);
            switch (Editable(target))
            {
                case TMP_InputField field: field.text = text; return true;
                case TMP_Dropdown dropdown: dropdown.value = int.Parse(text, CultureInfo.InvariantCulture); return true;
                case Slider slider: slider.value = float.Parse(text, CultureInfo.InvariantCulture); return true;
                default: return false;
            }
        }

        private static Selectable Editable(GameObject go) =>
            go?.GetComponents<Selectable>().FirstOrDefault(s => s.CanInteract && s is TMP_InputField or TMP_Dropdown or Slider);

        /// <summary>The non-empty texts of the enabled TMP_Text and Text on active objects, in scene order, but not under a CanvasGroup at alpha 0.</summary>
        public static IEnumerable<string> ShownTexts()
        {
            var texts = new List<string>();
            foreach (GameObject go in SceneOrder(go => CanvasGroup.Visible(go)))
            foreach (Graphic graphic in go.GetComponents<Graphic>())
            {
                string text = graphic is TMP_Text tmp ? tmp.text : graphic is Text legacy ? legacy.text : null;
                if (graphic.enabled && !string.IsNullOrEmpty(text)) texts.Add(text);
            }
            return texts;
        }

        /// <summary>Adds a listener as a scene file wires one: it stays through RemoveAllListeners and Instantiate points it at the copy.</summary>
        public static void Wire(UnityEvent unityEvent, UnityAction call) => Persist(unityEvent, call, null);

        /// <summary>A persistent listener that receives the event's value.</summary>
        public static void Wire<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => Persist(unityEvent, call, null);

        /// <summary>A persistent listener called with a fixed argument, as the Inspector sets one.</summary>
        public static void Wire<T>(UnityEvent unityEvent, UnityAction<T> call, T argument) => Persist(unityEvent, call, new object[] { argument });

        private static void Persist(UnityEventBase unityEvent, Delegate call, object[] arguments)
        {
            if (call.Target is not Object target || call.GetInvocationList().Length != 1)
                throw new ArgumentException("A persistent listener calls one method of a component or asset.", nameof(call));
            unityEvent.AddPersistentCall(target, call.Method, arguments);
        }

        // ---- finding objects as the pointer would ----

        // The first active object in scene order with that name (or ending in that path, "Card/Open")
        // that a pointer can reach: no CanvasGroup above it stops raycasts. "Open#2" is the second
        // such object, for the copies of one prefab.
        private static GameObject Find(string objectName, Func<GameObject, bool> accepts)
        {
            int hash = objectName.LastIndexOf('#'), nth = 1;
            if (hash > 0 && int.TryParse(objectName[(hash + 1)..], out int n) && n > 0) (nth, objectName) = (n, objectName[..hash]);
            string[] path = objectName.Trim('/').Split('/');
            return SceneOrder(go => CanvasGroup.AllowsRaycasts(go)).Where(go => Named(go, path) && accepts(go)).Skip(nth - 1).FirstOrDefault();
        }

        private static bool Named(GameObject go, string[] path)
        {
            Transform t = go.transform;
            for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
                if (t is null || t.name != path[i]) return false;
            return true;
        }

        // Active objects of the loaded scenes, depth first; a subtree that `enters` refuses is skipped.
        private static IEnumerable<GameObject> SceneOrder(Func<GameObject, bool> enters)
        {
            var stack = new Stack<GameObject>(Runtime.LoadedRoots().Reverse());
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                if (!go || !go.activeInHierarchy || !enters(go)) continue;
                yield return go;
                for (int i = go.transform.childCount - 1; i >= 0; i--) stack.Push(go.transform.GetChild(i).gameObject);
            }
        }

        private static IEnumerable<T> Handlers<T>(GameObject go) =>
            go.GetComponents<T>().Where(h => h is not Behaviour behaviour || behaviour.isActiveAndEnabled);

        // As Unity's ExecuteEvents: each live handler in turn, an exception logged and the rest still run.
        private static void Deliver<T>(GameObject go, Action<T> send)
        {
            foreach (T handler in Handlers<T>(go).ToArray())
            {
                if (handler is Behaviour behaviour && !behaviour.isActiveAndEnabled) continue;
                try { send(handler); }
                catch (Exception exception) { Debug.LogException(exception); }
            }
        }
    }
}
