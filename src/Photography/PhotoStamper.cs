/*
 * Places stamp images on the photo one by one at random anchor points. SetStamps stores the list,
 * ApplyStamps copies it into a queue and refills the anchor pool, and Update then waits
 * stampIntervalTime before each stamp. Each stamp is a prefab instance under a randomly chosen
 * free anchor, given a random tilt. Every spawned stamp is tracked in appliedStamps so
 * RemoveStamps can destroy them all.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Photography.Stamps;
using UnityEngine;

namespace Photography
{
    public class PhotoStamper : MonoBehaviour
    {
        [SerializeField] private GameObject stampImagePrefab;
        /// <summary>
        /// Each child of this object is one anchor; the children are read once in Awake.
        /// </summary>
        [SerializeField] private GameObject definedStampAnchorPoints;
        private Transform[] stampAnchors;
        
        List<StampCondition> stamps = new List<StampCondition>();
        
        
        /// <summary>
        /// Anchors still free in the current run; each used anchor is removed so two stamps never
        /// share one.
        /// </summary>
        private List<Transform> workingAnchors;

        private List<GameObject> appliedStamps = new List<GameObject>();

        private Queue<StampCondition> stampQueue;
        private Vector3 punchScaleTarget = Vector3.one * 0.25f;
        private float punchScaleDuration = 0.35f;

        private float tick;
        /// <summary>
        /// Seconds between stamps; the first stamp also waits this long after ApplyStamps.
        /// </summary>
        private float stampIntervalTime = 0.5f;

        private void Awake()
        {
            GetStampAnchors();
            
        }

        private void GetStampAnchors()
        {
            if (definedStampAnchorPoints == null)
            {
                Debug.LogError("[PhotoStamper ERROR: Root stamp anchor points missing!]");
                return;
            }

            // Reached only when the root is assigned; otherwise the method returns early and
            // stampAnchors stays null.
            stampAnchors = new Transform[definedStampAnchorPoints.transform.childCount];
            
            for (int i = 0; i < stampAnchors.Length; i++)
            {
                stampAnchors[i] = definedStampAnchorPoints.transform.GetChild(i);
            }
        }

        public void SetStamps(List<StampCondition> newStamps)
        {
            // Only the reference is stored; nothing is shown until ApplyStamps.
            stamps = newStamps;
        }
        /// <summary>
        /// Populates a Queue with StampConditions and randomly selects a stampAnchor available to hold the stamp image
        /// </summary>
        public void ApplyStamps()
        {
            // A null or empty list leaves any previous queue in place; otherwise a fresh queue and
            // the full anchor pool replace the old ones.
            if (stamps == null || stamps.Count == 0)
            {
                return;
            }
            
            stampQueue = new Queue<StampCondition>();
            workingAnchors = stampAnchors.ToList();

            foreach (var stampCondition in stamps)
            {
                stampQueue.Enqueue(stampCondition);
            }

            tick = 0.0f;
        }

        private void Update()
        {
            if (stampQueue == null || stampQueue.Count == 0)
            {
                return;
            }
            
            // Example: with the 0.5 s interval at 60 fps the wait lasts about 31 frames, so stamps
            // appear roughly every half second.
            if (tick <= stampIntervalTime)
            {
                tick += Time.deltaTime;
                return;
            }
            
            var currentStamp = stampQueue.Dequeue();
            
            // Random.Range with int arguments excludes the upper bound, so every index in the list
            // can be chosen.
            var anchor = workingAnchors[UnityEngine.Random.Range(0, workingAnchors.Count)];
            workingAnchors.Remove(anchor);
            
            var stmPhotoStamp = Instantiate(stampImagePrefab, anchor).GetComponent<PhotoStamp>();

            // Tilt between -45 and 45 degrees around Z, set as world rotation before
            // ApplyStampDetails reads the transform, so the saved rotation includes it.
            var randZ = UnityEngine.Random.Range(-45f, 45f);
            var rotationZ = new Vector3(0, 0, randZ);
            stmPhotoStamp.GetComponent<Transform>().rotation = Quaternion.Euler(rotationZ);

            stmPhotoStamp.ApplyStampDetails(currentStamp);
            stmPhotoStamp.transform.DOPunchScale(punchScaleTarget, punchScaleDuration);
            appliedStamps.Add(stmPhotoStamp.gameObject);

            tick = 0.0f;
        }

        public void RemoveStamps()
        {
            if (appliedStamps == null)
            {
                return;
            }
            
            // Walks backwards so removing entries from the list does not skip any.
            for (var i = appliedStamps.Count - 1; i >= 0; i--)
            {
                var go = appliedStamps[i];
                appliedStamps.Remove(go);
                Destroy(go);
            }
        }
        
        private void OnValidate()
        {
            CheckFields();
        }

        private void CheckFields()
        {
            NullCheckFields(stampImagePrefab, nameof(stampImagePrefab));
            NullCheckFields(definedStampAnchorPoints, nameof(definedStampAnchorPoints));
        }

        private void NullCheckFields(object field, string fieldName)
        {
            if (field == null)
            {
                Debug.LogError($"Error in [PhotoStamper] {fieldName} is null");
            }
        }
    }
}
