/*
 * Immutable record of one click: the object hit, the world position, the layer and the click
 * count. Each constructor fills only the fields it receives and leaves the rest at defaults (null
 * object, zero position, layer 0).
 */
using UnityEngine;

namespace VeldeFen.Highwater.Inputs
{
	public class ClickInfo
	{
		public ClickInfo()
		{
		}

		public ClickInfo(RaycastHit hit, int numberOfClicks)
		{
			this.numberOfClicks = numberOfClicks;
			worldPosition = hit.point;
			objectHit = hit.collider.gameObject;
			layer = objectHit.layer;
		}

		public ClickInfo(GameObject objectHit, int numberOfClicks)
		{
			this.numberOfClicks = numberOfClicks;
			this.objectHit = objectHit;
		}

		public ClickInfo( int numberOfClicks, Vector3 worldPosition, int layer)
		{
			this.numberOfClicks = numberOfClicks;
			this.worldPosition = worldPosition;
			this.layer = layer;
		}

		public Vector3 GetClickPositionInWorld()
		{
			return worldPosition;
		}

		public int GetClickedLayer()
		{
			return layer;
		}

		/// <summary>
		/// Any count above one qualifies: 2 returns true, 1 returns false.
		/// </summary>
		public bool IsAsapClick()
		{
			return numberOfClicks > 1;
		}

		public GameObject GetObjectHit()
		{
			return objectHit;
		}
		
		private readonly int numberOfClicks;
		private readonly Vector3 worldPosition;
		private readonly int layer;

		private readonly GameObject objectHit;
	}
}
