// Stand-in for UnityEngine.UI (Graphic, Image, Text, Button, InputField), UnityEngine.Events and
// UnityEngine.SceneManagement, as far as the scripts use them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    /// <summary>
    /// Only AddListener and Invoke exist here; Unity's event also has RemoveListener and
    /// RemoveAllListeners.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        /// <summary>
        /// Gives every root object the host keeps, whatever the scene name; Unity gives only the
        /// roots of this scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() =>
            EngineHost.objects.OfType<GameObject>().Where(go => go.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineHost.SceneName };
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = string.Empty;
        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        /// <summary>Stand-in for a tap: whether the control is enabled, active in the hierarchy and interactable.</summary>
        public bool CanPress => isActiveAndEnabled && interactable;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Stand-in for a tap on the button; returns whether it reacted.</summary>
        public bool Press()
        {
            if (!CanPress) return false;
            try { onClick.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public string text = string.Empty;
        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>Stand-in for a user finishing an edit with this text.</summary>
        public bool EndEdit(string value)
        {
            if (!CanPress) return false;
            text = value;
            try { onEndEdit.Invoke(value); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }
    }
}
