// The user's touches (stand-in API, not Unity's): click, type, drag, hold and lift on an object, sent to its handlers as Unity's input module would.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class UserInput
    {
        // pointer down, up and click; the click reaches the pressed object only when it is also the nearest click handler (as in Unity)
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            PointerEventData data = Press(go, out GameObject pressed);
            if (pressed == null) return false;
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (pressed == Nearest<IPointerClickHandler>(go)) Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            return true;
        }

        // a press, a move by delta (begin drag, drag, end drag on the nearest drag handler) and a release, without a click
        public static bool Drag(GameObject go, Vector2 delta)
        {
            if (go == null || !go.activeInHierarchy) return false;
            PointerEventData data = Press(go, out GameObject pressed);
            GameObject dragged = Nearest<IDragHandler>(go);
            data.position = data.pressPosition + delta;
            data.delta = delta;
            if (dragged != null)
            {
                Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
                Execute<IDragHandler>(dragged, h => h.OnDrag(data));
            }
            if (pressed != null) Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (dragged != null) Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
            return pressed != null || dragged != null;
        }

        // a finger put down on the object and held there (several fingers at once: a chord held on a fingerboard)
        public static bool Hold(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            Press(go, out GameObject pressed);
            return pressed != null;
        }

        // the held finger lifted from the object
        public static bool Lift(GameObject go)
        {
            GameObject pressed = go == null || !go.activeInHierarchy ? null : Nearest<IPointerUpHandler>(go);
            if (pressed == null) return false;
            Vector3 p = go.transform.position;
            var data = new PointerEventData(EventSystem.current) { position = new Vector2(p.x, p.y), pressPosition = new Vector2(p.x, p.y) };
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            return true;
        }

        // the field's text becomes the typed text (onValueChanged), then editing ends (onEndEdit)
        public static bool Type(GameObject go, string text)
        {
            if (go == null || !go.activeInHierarchy) return false;
            InputField field = go.GetComponentInParent<InputField>();
            if (field == null || !field.IsActive() || !field.IsInteractable()) return false;
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            return true;
        }

        static PointerEventData Press(GameObject go, out GameObject pressed)
        {
            EventSystem es = EventSystem.current;
            Vector3 p = go.transform.position;
            var data = new PointerEventData(es) { position = new Vector2(p.x, p.y), pressPosition = new Vector2(p.x, p.y), clickCount = 1 };
            if (Nearest<Selectable>(go) != es.currentSelectedGameObject) es.SetSelectedGameObject(null);
            pressed = Nearest<IPointerDownHandler>(go);
            if (pressed != null) Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            else pressed = Nearest<IPointerClickHandler>(go);
            return data;
        }

        // the object itself or its nearest parent that has an active, enabled component of type T
        static GameObject Nearest<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && Takes(c)) list.Add(h);
            return list;
        }

        static bool Takes(Component c) { return c != null && (!(c is Behaviour b) || b.isActiveAndEnabled); }

        static void Execute<T>(GameObject go, Action<T> call)
        {
            foreach (T h in Handlers<T>(go))
                if (Takes((Component)(object)h))
                    EngineLoop.Guard(() => call(h)); // logged, and the other handlers and the frame go on (as in Unity)
        }
    }
}
