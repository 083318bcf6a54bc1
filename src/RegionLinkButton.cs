/*
 * A button handler that asks the handbook controller singleton to open the page for its configured
 * region.
 */
using Controller;
using Handbook.Content;
using Model;
using UnityEngine;
using Utils;

public class RegionLinkButton : MonoBehaviour
{
    public Region region;

    private void Awake() {
        if (region == Region.Test){
            PageComponent pageComponent = transform.parent.GetComponent<PageComponent>();
        }
    }

    public void GoToRegion()
    {
        MonoSingleton<HandbookController>.Instance.SetPageFromObject(region);
    }
}
