/*
 * Pools highlight objects per shape. Each inspector entry gives a prefab, a parent that holds the
 * idle instances, and a starting count; Start creates that many inactive instances.
 * GetPooledInstance takes the first child of the shape's parent, moves it out and activates it,
 * and adds 50 more when the parent is empty. ReturnPooledInstance deactivates an instance and puts
 * it back under the parent. The parent's children therefore form the free list.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using static Utils.StringExtensions;
using Object = UnityEngine.Object;

namespace View.Handlers
{
    public class HighlightPoolHandler : MonoSingleton<HighlightPoolHandler>
    {
        [Serializable]
        public class ShapeData
        {
            public HighlightShapeComponent.HighlightShape shape;
            public int count;
            /// <summary>
            /// Counts every instance created for this shape, including those currently handed out.
            /// </summary>
            public int currentTotal;
            public GameObject prefab;
            public Transform parent;
        }

        /// <summary>
        /// AddToPool looks entries up by shape and uses the first match. A second entry for the
        /// same shape therefore adds its count to the first entry's pool.
        /// </summary>
        [FormerlySerializedAs("initialCountsForPool")] [SerializeField] private List<ShapeData> shapeData;

        public void Start()
        {
            foreach (var shapeData in shapeData)
            {
                AddToPool(shapeData.shape, shapeData.count);
            }
        }

        /// <summary>
        /// Linear search over the entries; returns null when no entry matches the shape.
        /// </summary>
        private ShapeData GetDataForShape(HighlightShapeComponent.HighlightShape shape)
        {
            foreach (var data in shapeData)
            {
                if (data.shape == shape)
                    return data;
            }

            return null;
        }

        public GameObject GetPooledInstance(GameObject prefab, Vector3 position, Quaternion rotation, Transform newParent)
        {
            // The prefab argument is used only to read its shape; the returned object comes from
            // the pool.
            var shape = prefab.GetComponent<HighlightShapeComponent>().highlightShape;
            var data = GetDataForShape(shape);

            // Growth example: a pool that starts with 20 and has handed all of them out gets 50
            // more, so currentTotal becomes 70.
            if (data.parent.childCount == 0)
            {
                AddToPool(shape, 50);
                print($"Growing the highlight pool for {shape} to {data.currentTotal}".Yellow().Bold());
            }

            var child = data.parent.GetChild(0);
            // Reparenting removes the child from the pool parent, so the next call's GetChild(0)
            // returns a different instance.
            child.SetParent(newParent);
            child.SetPositionAndRotation(position, rotation);
            child.gameObject.SetActive(true);
            child.GetComponent<Tiles.Landscape.HighlightMesh>().EnableCollider();

            return child.gameObject;
        }

        public void ReturnPooledInstance(GameObject instance)
        {
            if (instance == null)
            {
                Debug.LogError("Instance null");
                return;
            }

            instance.SetActive(false);
            var shape = instance.GetComponent<HighlightShapeComponent>().highlightShape;
            var data = GetDataForShape(shape);
            // The instance goes back under the parent of the entry for its own shape, which makes
            // it available to GetPooledInstance again.
            instance.transform.SetParent(data.parent);
        }

        private void AddToPool(HighlightShapeComponent.HighlightShape shape, int count)
        {
            var data = GetDataForShape(shape);

            for (var i = 0; i < count; i++)
            {
                Instantiate(data.prefab, data.parent).SetActive(false);
                data.currentTotal++;
            }
        }
    }
}
