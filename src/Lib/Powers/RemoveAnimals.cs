/*
 * The first ready poll removes every herd at once and then either deselects the power or, with the
 * continue key held, re-arms it. Only the hit tile is highlighted.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;

namespace Lib.Powers
{
  public class RemoveAnimals : Power
  {
    public override HashSet<GameplayTile> GetHighlightTiles()
    {
      HashSet<GameplayTile> highlightTiles = new HashSet<GameplayTile>();
            
      if (_hitTile != null)
      {
        highlightTiles.Add(_hitTile);
      }

      return highlightTiles;
    }
    
    /// <summary>
    /// With no ready flag, this poll only arms the power, so herds go on the following poll.
    /// </summary>
    public override void PollInput()
    {
      if (IsReady)
      {
        var herds = MonoSingleton<AnimalsHandler>.Instance.Herds;

        for (int i = 0; i < herds.Count; i++)
        {
          herds[i].RemoveHerdInstantly();
        }
   
        DeselectOrContinue();
      }
      else
      {
        SetReady();
      }
    }

    /// <summary>
    /// Empty override that does not call the base, so the first-appearance highlight is not hidden
    /// on selection.
    /// </summary>
    public override void SelectPower()
    {
    }

    public override void DeselectPower()
    {
    }
  }
}
