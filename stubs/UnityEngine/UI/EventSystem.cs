// Stand-in for the Unity engine: the EventSystem (selected object, pointer over UI) and its event data.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem active;
        GameObject selected;
        int overUiFrame = -10;

        // The last enabled one; made on demand when the scene has none.
        public static EventSystem current
        {
            get
            {
                if (active == null)
                    active = FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>();
                return active;
            }
        }

        public GameObject currentSelectedGameObject { get { return selected ? selected : null; } }

        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

        // The stand-in player's UI clicks put the pointer over UI for that frame and the next.
        public bool IsPointerOverGameObject() { return Time.frameCount - overUiFrame <= 1; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (IsPointerOverGameObject() && selected)
                raycastResults.Add(new RaycastResult { gameObject = selected });
        }

        internal void StandInPointerOverUi() { overUiFrame = Time.frameCount; }

        void OnEnable() { active = this; }
    }
}
