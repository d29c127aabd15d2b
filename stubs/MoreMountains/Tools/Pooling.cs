// Stand-in for MoreMountains.Tools pooling (MMObjectPooler, MMSimpleObjectPooler, MMPoolableObject):
// not the real MoreMountains library. A pooler hands out inactive clones of its prefab; a poolable
// object goes back to the pool by deactivating itself.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public abstract class MMObjectPooler : MonoBehaviour
    {
        public abstract GameObject GetPooledGameObject();
    }

    public class MMSimpleObjectPooler : MMObjectPooler
    {
        public GameObject GameObjectToPool;
        public int PoolSize = 20;
        public bool PoolCanExpand = true;
        protected List<GameObject> _pooledGameObjects;

        protected virtual void Awake() { FillObjectPool(); }

        public virtual void FillObjectPool()
        {
            _pooledGameObjects = new List<GameObject>();
            if (GameObjectToPool == null) return;
            for (int i = 0; i < PoolSize; i++) AddOneObjectToThePool();
        }

        protected virtual GameObject AddOneObjectToThePool()
        {
            GameObject newGameObject = Instantiate(GameObjectToPool);
            newGameObject.SetActive(false);
            newGameObject.name = GameObjectToPool.name + "-" + _pooledGameObjects.Count;
            _pooledGameObjects.Add(newGameObject);
            return newGameObject;
        }

        public override GameObject GetPooledGameObject()
        {
            if (_pooledGameObjects == null) FillObjectPool();
            foreach (GameObject pooled in _pooledGameObjects)
                if (pooled != null && !pooled.activeInHierarchy) return pooled;
            return PoolCanExpand && GameObjectToPool != null ? AddOneObjectToThePool() : null;
        }
    }

    public class MMPoolableObject : MonoBehaviour
    {
        /// the time after which the object goes back to the pool (0: never)
        public float LifeTime = 0f;
        public delegate void Events();
        public event Events OnSpawnComplete;

        public virtual void Destroy() { gameObject.SetActive(false); }

        protected virtual void Update() { }

        /// <summary>Each life lasts LifeTime; the count stops when the object goes back to the pool.</summary>
        protected virtual void OnEnable()
        {
            if (LifeTime > 0f) StartCoroutine(LifeTimeCountdown());
        }

        protected virtual IEnumerator LifeTimeCountdown()
        {
            yield return new WaitForSeconds(LifeTime);
            Destroy();
        }

        protected virtual void OnDisable() { }

        public virtual void TriggerOnSpawnComplete() { OnSpawnComplete?.Invoke(); }
    }
}
