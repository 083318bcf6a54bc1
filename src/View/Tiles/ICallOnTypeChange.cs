using System;
using Model;
using UnityEngine;

namespace View.Tiles
{
	/// <summary>
	/// This interface is called when the player changes the tile type
	/// </summary>
	public interface ICallOnTypeChange
	{
		/// <summary>
		/// Receives the type the tile has changed to.
		/// </summary>
		void UpdateOnTypeChange(Model.Type newType);
	}
}
