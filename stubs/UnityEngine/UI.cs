// A plain stand-in for the Unity engine's UI (UnityEngine.UI), not the engine itself: only the
// members that the scripts and the host call.
using System;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Color color = new Color { r = 1, g = 1, b = 1, a = 1 };
        public Sprite sprite;
        public void SetNativeSize() { }
    }

    public class Button : Component
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A copy keeps none of the listeners added at run time.
        internal override Component Copy()
        {
            Button b = (Button)base.Copy();
            b.onClick = new ButtonClickedEvent();
            return b;
        }

        public class ButtonClickedEvent
        {
            Action _mCalls;
            public void AddListener(Action call) => _mCalls += call;
            public void RemoveListener(Action call) => _mCalls -= call;
            public void Invoke() => _mCalls?.Invoke();
        }
    }
}
