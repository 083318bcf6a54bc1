/*
 * Test driver that moves a model toward a target transform and feeds AnimalAnimation its speed and
 * turn targets, or requests a fidget once close.
 */
using Framework;
using UnityEngine;
using View;

public class AnimalTester : MonoBehaviour
{
    // STATE
    [SerializeField] private ViewAnimalIndividual viewIndividual;
    
    // COMPONENTS
    [SerializeField] private AnimalAnimation animation;
    [SerializeField] private Transform animalModel;
    [SerializeField] private Transform target;
    
    // RUNTIME
    public void Update()
    {
        // Distance from a point 0.2 ahead of the model, divided by 3; below 0.12 means within 0.36
        // units, so the model stops and fidgets.
        var t = Mathf.Clamp01(Vector3.Distance(target.position, (animalModel.position + (animalModel.forward * 0.2f))) / 3f);
        if (t < 0.12f)
        {
            animation.RefreshFidget();
            return;
        }
        
        var attractorDir = (target.position - transform.position).normalized;
        
        // The raw distance is passed as the proportion; SetTargetPositionAndSpeed clamps it, so 1
        // unit or farther means full speed.
        animation.SetTargetPositionAndSpeed(target.position, Vector3.Distance(target.position, transform.position));

        animalModel.position = Vector3.MoveTowards(animalModel.position, target.position, 0.3f * Time.deltaTime);
        animalModel.rotation = Quaternion.Slerp(animalModel.rotation,  Quaternion.LookRotation(attractorDir), viewIndividual.RotationAnglePerSecond * Mathf.Deg2Rad * Time.deltaTime);
    }
}
