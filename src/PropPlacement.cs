/*
 * Activates one prop picked at random from weighted entries and can turn it to a random quarter
 * rotation about the vertical axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropPlacement : MonoBehaviour
{
    [System.Serializable]
    public struct PropSpawns
    {
        public GameObject Prop;
        public int BucketInstances;
    }

    public bool RandomizeRotation = true;
    public PropSpawns[] Spawns;

    private void Start()
    {
        var instanceBucket = new List<GameObject>();
        foreach (var spawn in Spawns)
        {
            for (var i = 0; i < spawn.BucketInstances; i++)
                instanceBucket.Add(spawn.Prop);
        }

        var index = Random.Range(0, instanceBucket.Count);
        instanceBucket[index].SetActive(true);

        if (RandomizeRotation)
        {
            instanceBucket[index].transform.rotation =
                Quaternion.Euler(0, Random.Range(0, 4) * 90, 0);
        }
    }
}
