/*
 * Marks a timed window on its GameObject: Update counts up from zero, turns IsActive on once the
 * start time passes, and destroys the object at start plus duration.
 */
using View.Animals;
using UnityEngine;

public class AnimalAirReservation : MonoBehaviour
{
    private float timer;
    public Animal animal;

    private float startTime;
    private float timeOut;

    private bool isActive;
    public bool IsActive => isActive;

    public void Activate(float startTime, float duration)
    {
        this.startTime = startTime;
        this.timeOut = startTime + duration;
    }

    void Update()
    {
        timer += Time.deltaTime;

        if (!isActive && timer >= startTime)
        {
            isActive = true;
        }

        if (timer >= timeOut)
        {
            Destroy(this.gameObject);
        }
    }
}
