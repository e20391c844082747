using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// Raises OnClickEvent with its object when the object is tapped (the "OnClick" message).
    /// </summary>
    public class Clickable : MonoBehaviour
    {
        public delegate void ClickAction(GameObject gameObject);

        public event ClickAction OnClickEvent;

        public static Clickable Instance(GameObject gameObject)
        {
            Clickable clickable = gameObject.GetComponent<Clickable>();
            if (clickable == null)
            {
                clickable = gameObject.AddComponent<Clickable>();
            }
            return clickable;
        }

        private void OnClick()
        {
            if (OnClickEvent != null)
            {
                OnClickEvent(gameObject);
            }
        }
    }
}
