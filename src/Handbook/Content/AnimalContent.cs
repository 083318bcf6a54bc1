/*
 * A MonoBehaviour that holds an animal entry's UI: two text fields for title and body, three
 * images, and the AnimalData record it displays.
 */
using Handbook.Generator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Handbook.Content
{
    [System.Serializable]
    public class AnimalContent : MonoBehaviour
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Content;
        public Image SidebarImage;
        public Image AnimalIcon;
        public Image AnimalImage;
        public Generator.AnimalData AnimalData;
    }
}
