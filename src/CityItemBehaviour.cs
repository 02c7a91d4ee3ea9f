/*
 * Holds a city object's selected flag and client id, and raises SelectedEvent whenever the flag
 * actually changes.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class CityItemBehaviour : MonoBehaviour
    {
        public delegate void SelectedAction(bool selected);

        public bool IsMoving;

        public int ClientId;

        public Vector3 CameraZoomInOffset = new Vector3(0, 15, -10);

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Assigning the current value again does nothing, so listeners hear only real
                // changes.
                if (_selected == value)
                {
                    return;
                }

                _selected = value;
                SelectedEvent?.Invoke(value);
            }
        }

        public event SelectedAction SelectedEvent;

    }
}
