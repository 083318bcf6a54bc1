/*
 * Resizable buildings report their centre as an integer grid coordinate.
 */
using UnityEngine;

namespace Model.Buildings.Interfaces
{
	public interface IResizable
	{
		Vector2Int GetCenter();
	}
}
