/*
 * Places at most one randomly chosen decoration under a parent transform, with probability
 * chanceToSpawnDecoration. It sits at a random horizontal offset plus a fixed offset. Start
 * defaults parent to this object and spawns only when a gameplay tile is above it. SpawnChildren
 * and DeleteObjects are public and can be called again to respawn or clear.
 */
using Controller;
using Framework;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Decor
{
    public class SimpleTypeDecorator : MonoBehaviour
    {
        [SerializeField] private Framework.FloatRange possibleScale = new Framework.FloatRange(1,1);
        [SerializeField] private GameObject[] decorationsToChooseFrom;
        [SerializeField] private float chanceToSpawnDecoration;
        [SerializeField] private float maxDecorationOffset;
        [SerializeField] private Vector3 offset;
        [SerializeField] private Transform parent;

        void Start()
        {
            if (parent == null) { parent = transform; }
            
            if(GetComponentInParent<GameplayTile>())
                SpawnChildren();
        }

        public void SpawnChildren()
        {
            DeleteObjects();
            
            // For example, a chance of 0.3 spawns when Random.value is below 0.3, and a chance of
            // 0 never spawns. An empty prefab array also leaves nothing.
            if (Random.value >= chanceToSpawnDecoration || decorationsToChooseFrom.Length == 0) 
                return;
            
            var obj = Instantiate(decorationsToChooseFrom[Random.Range(0, decorationsToChooseFrom.Length)], parent);
            // x and z fall within plus or minus maxDecorationOffset, and y is 0.1 before the fixed
            // offset is added.
            obj.transform.localPosition = new Vector3(
                Random.Range(-maxDecorationOffset, maxDecorationOffset),
                0.1f,
                Random.Range(-maxDecorationOffset, maxDecorationOffset)
            ) + offset;

            obj.transform.SetScale(possibleScale.ChooseRandom());
        }

        public void DeleteObjects() => parent.DestroyChildren();
    }
}
