/*
 * On Awake, gives the sprite renderer one sprite picked from the list by ChooseOne.
 */
using UnityEngine;
using Utils;

public class RandomSprite : MonoBehaviour
{
    [SerializeField]
    public Sprite[] _sprites;

    private void Awake()
    {
        GetComponent<SpriteRenderer>().sprite = _sprites.ChooseOne();
    }
}
