/*
 * Lets the player place this object on the Landscape layer with a left click and, while the button
 * stays held, turn it to face the landscape point under the cursor.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Volvy : MonoBehaviour
{
    private bool isDragging;
    
    // Update is called once per frame
    void Update()
    {
        // A press moves the object to the clicked landscape point; a press that misses the
        // Landscape layer starts no drag.
        if (Mouse.current.leftButton.wasPressedThisFrame && Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), out RaycastHit hit, float.PositiveInfinity, LayerMask.GetMask("Landscape")))
        {
            transform.position = hit.point;
            isDragging = true;
        }
        
        // Dragging only rotates; the position set on the press stays fixed.
        if (isDragging && Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), out RaycastHit hit2, float.PositiveInfinity, LayerMask.GetMask("Landscape")))
        {
            transform.LookAt(hit2.point);
        }

        if (Mouse.current.leftButton.wasReleasedThisFrame)
        {
            isDragging = false;
        }
    }
}
