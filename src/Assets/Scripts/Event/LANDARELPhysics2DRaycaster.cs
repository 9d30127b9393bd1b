/*
 * Picks at most one 2D physics hit under the pointer for the event system. It casts the camera ray
 * through the pointer's screen position against every 2D collider in the event mask. Each hit is
 * scored by the sorting layer of the first SpriteRenderer on or under it, and only the top-layered
 * hit is appended.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using LANDAREL;

namespace UnityEngine.EventSystems {
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("LandaRel/Event/Physics 2D Raycaster")]
	public class LANDARELPhysics2DRaycaster : Physics2DRaycaster {
		protected LANDARELPhysics2DRaycaster() {
		}

		/// <summary>
		/// Returns the layer's order value rather than its ID, so layers compare by draw order; -1
		/// when no SpriteRenderer is found.
		/// </summary>
		private int GetSpriteSortingLayer(GameObject obj) {
			var sr = obj.GetComponentInChildren<SpriteRenderer>();
			if (sr != null) {
				return SortingLayer.GetLayerValueFromID(sr.sortingLayerID);
			}
			return -1;
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			if (eventCamera == null) {
				return;
			}

			var ray = eventCamera.ScreenPointToRay(eventData.position);
			// The ray length spans the camera's clip range.
			var dist = eventCamera.farClipPlane - eventCamera.nearClipPlane;
			var hits = Physics2D.GetRayIntersectionAll(ray, dist, finalEventMask);
			RaycastResult? best_result = null;

			if (hits.Length > 0) {
				for (int i = 0, imax = hits.Length; i < imax; ++i) {
					var result = new RaycastResult {
						gameObject = hits[i].collider.gameObject,
						module = this,
						distance = Vector3.Distance(eventCamera.transform.position, hits[i].transform.position),
						index = resultAppendList.Count,
					};
					result.sortingLayer = GetSpriteSortingLayer(result.gameObject);

					// A hit replaces the current best only when its sorting layer is strictly
					// higher, so on a tie the earlier hit in the returned array wins.
					if (best_result != null && best_result.Value.sortingLayer >= result.sortingLayer) {
						continue;
					}
					if (Util.channel_enabled["ui.hoverspam"]) {
						string log = "Raycast found: ";
						for (int k = 0; k < resultAppendList.Count; ++k) {
							log += string.Format("{0}-{1}\t", resultAppendList[k].sortingLayer, resultAppendList[k].gameObject.name);
						}
					}

					best_result = result;
				}
				// Only the winner is appended, and not if an equal result is already in the list.
				if (best_result.HasValue && !resultAppendList.Contains(best_result.Value)) {
					resultAppendList.Add(best_result.Value);
				}
			}
		}
	}
}
