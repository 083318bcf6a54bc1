/*
 * Shows exactly one of two pipe models: the left-right piece when SetPipeDirection gets true,
 * otherwise the top-bottom piece.
 */
using UnityEngine;

namespace View.Buildings.Tier1
{
    public class ViewPipe : MonoBehaviour
    {
        [SerializeField] private GameObject pipeLeftRight;
        [SerializeField] private GameObject pipeTopBottom;

        public void SetPipeDirection(bool leftRight)
        {
            pipeLeftRight.SetActive(leftRight);
            pipeTopBottom.SetActive(!leftRight);
        }
    }
}
