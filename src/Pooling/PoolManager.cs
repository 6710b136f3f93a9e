/*
 * A Unity component that builds one orb pool and one body-part pool of the kind chosen in
 * poolType. Both pools clone serialized prototypes through Instantiate. Awake builds them, and
 * calling InitPool again replaces both pools with new, empty ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pooling
{
    public class PoolManager : MonoBehaviour
    {
        public enum PoolType
        {
            Object,
            List,
            LinkedList
        }

        public PoolType poolType;
        public IPool<OrbController> Orb { get; private set; }
        public IPool<SnakeBody> SnakeBodyPart { get; private set; }

        [SerializeField] private OrbController m_OrbPrototype;
        [SerializeField] private SnakeBody m_BodyPartPrototype;
        
        /// <summary>
        /// Ring size for Object pools and starting size or limit for List pools; LinkedList pools
        /// ignore it.
        /// </summary>
        [SerializeField] private int capacity = 10;
        /// <summary>
        /// Read only when building List pools.
        /// </summary>
        public bool expandable = true;

        private void Awake()
        {
          InitPool();
        }

        public void InitPool()
        {
            switch (poolType)
            {
                case PoolType.Object:
                    Orb = new ObjectPool<OrbController>(() => OrbController.Instantiate(m_OrbPrototype), capacity);
                    SnakeBodyPart = new ObjectPool<SnakeBody>(() => SnakeBody.Instantiate(m_BodyPartPrototype), capacity);
                    break;
                case PoolType.List:
                    Orb = new ListPool<OrbController>(() => OrbController.Instantiate(m_OrbPrototype), capacity,
                       o => o.gameObject.activeInHierarchy, expandable);
                    SnakeBodyPart = new ListPool<SnakeBody>(() => SnakeBody.Instantiate(m_BodyPartPrototype), capacity,
                        o => o.gameObject.activeInHierarchy, expandable);
                    break;
                case PoolType.LinkedList:
                    // These pools reuse only objects that are passed back through Consume.
                    Orb = new LinkedListPool<OrbController>(() => OrbController.Instantiate(m_OrbPrototype));
                    SnakeBodyPart = new LinkedListPool<SnakeBody>(() => SnakeBody.Instantiate(m_BodyPartPrototype));
                    break;
                default:
                    break;
            }
        }
    }
}
