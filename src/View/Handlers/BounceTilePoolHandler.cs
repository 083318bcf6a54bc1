/*
 * Keeps a reusable stock of bounce tiles that callers take under a given parent and hand back
 * later, instead of creating and destroying tiles. The pool is built in Awake, so GetTileFromPool
 * must not run before this singleton has woken.
 */
using BitCode.Pooling;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using UnityEngine;
using Utils;
using View.Effects;
using View.Tiles.Gameplay;

namespace View.Handlers
{
    public class BounceTilePoolHandler : MonoSingleton<BounceTilePoolHandler>
    {
        [SerializeField] private BounceTile bounceTilePrefab;

        /// <summary>
        /// Size the pool is created with. When no tile is free, it grows in steps of 50, not by
        /// this amount.
        /// </summary>
        private int _initialPoolSize = 200;

        private AutoComponentPrefabPool<BounceTile> _prefabPool;
        private GameObject _poolHolder;

        public override void Awake()
        {
            base.Awake();
            BuildPool();
        }

        private void BuildPool()
        {
            _prefabPool =
                new AutoComponentPrefabPool<BounceTile>(bounceTilePrefab, SetEditorParent, ResetRotatable,
                    _initialPoolSize);
        }

        public BounceTile GetTileFromPool(Transform parent)
        {
            // Grows only when no tile is free, so the Get below always has one to hand out. For
            // example, with all 200 tiles taken, the 201st request first calls Grow(50).
            if (_prefabPool.AvailableCount == 0)
            {
                Debug.Log("Growing bounce tile pool by 50".Yellow());
                _prefabPool.Grow(50);
            }

            BounceTile tile = _prefabPool.Get();
            // Setting localPosition after reparenting puts the tile at the parent's origin.
            tile.transform.parent = parent;
            tile.transform.localPosition = Vector3.zero;
            return tile;
        }

        public void ReturnTileToPool(BounceTile bounceTile)
        {
            _prefabPool.Return(bounceTile);
        }

        private void SetEditorParent(BounceTile bounce)
        {
        }

        private void ResetRotatable(BounceTile bounce)
        {
        }
    }
}
