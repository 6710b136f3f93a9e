using UnityEngine;
using UnityEngine.UI;

namespace Snake.GUI.Effects
{
    /// <summary>
    /// Name and rank label that floats over its snake's head; it hides once the head is gone.
    /// </summary>
    public class SnakeInfoDisplay : MonoBehaviour
    {
        [SerializeField] private Text nameText;
        [SerializeField] private Text runkText;
        [SerializeField] private Vector3 offset = new Vector3(0, 0, 1.5f);

        private Transform target;

        public void Setup(Transform target, string name, string runk)
        {
            this.target = target;
            nameText.text = name;
            UpdateRunk(runk);
        }

        public void UpdateRunk(string runk)
        {
            runkText.text = runk;
        }

        private void LateUpdate()
        {
            if (target == null || !target.gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
                return;
            }

            transform.position = target.position + offset;
        }
    }
}
