/*
 * Keeps the alpha a cloud's material had when it woke and switches between that and InsideAlpha,
 * depending on whether ChangeOpacity is told the camera is inside, logging each new alpha.
 */
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// A cloud that turns see-through while the camera is inside it.
    /// </summary>
    public class CloudsBehavior : MonoBehaviour
    {
        public float InsideAlpha = 0.2f;

        private float _alpha = 1f;

        private void Awake()
        {
            this._alpha = this.GetComponent<Renderer>().material.color.a;
        }

        public void ChangeOpacity(bool inside)
        {
            var material = this.GetComponent<Renderer>().material;
            var color = material.color;
            // Color is a value type, so the changed copy only takes effect once it is written back
            // to the material below.
            color.a = inside ? this.InsideAlpha : this._alpha;
            material.color = color;
            Debug.Log("Cloud " + this.name + " opacity: " + color.a);
        }
    }
}
