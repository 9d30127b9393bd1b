/*
 * Fades a tooltip panel in and out through a CanvasGroup when the owning element is hovered or
 * selected. Pointer enter and select start Show; pointer exit and deselect start Hide. Show waits
 * fade_in_delay with WaitForSecondsRealtime, then activates the panel and fades it in. Hide stops
 * any Show coroutine that is still running, fades out, then deactivates the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

namespace LANDAREL
{
	/// <summary>
	/// Tooltip.
	/// Attached to a panel in a UI, this class listens for mouseover and focus events to show that panel
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
        public class Tooltip : MonoBehaviour,
	    IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public float fade_seconds = 0.2f;
		public float fade_in_delay = 0.1f;
		public CanvasGroup tip_fader;

		/// <summary>
		/// Kept so that HideCoroutine can stop a show that is still waiting or fading.
		/// </summary>
		private IEnumerator currentCorutine = null;

		void Start()
		{
			// Starts hidden and inactive. The null check only guards this step; both fades use
			// tip_fader without checking it.
			if (tip_fader != null)
			{
				tip_fader.alpha = 0;
				tip_fader.gameObject.SetActive(false);
			}
		}

		IEnumerator ShowCorutine()
		{
			yield return new WaitForSecondsRealtime(fade_in_delay);

			tip_fader.gameObject.SetActive(true);
			float seconds = 0;
			while (seconds < fade_seconds)
			{
				// Alpha steps by frame time over fade_seconds (for example 0.016 / 0.2 = 0.08 per
				// frame), clamped to 0..1. It starts from the current alpha, so a partly faded
				// panel reaches 1 before the loop ends.
				tip_fader.alpha = Mathf.Clamp01(tip_fader.alpha + Util.unscaledDeltaTime / fade_seconds);
				seconds += Util.unscaledDeltaTime;
				yield return null;
			}

			// Snaps to fully visible in case the per-frame steps stopped short of 1.
			tip_fader.alpha = 1.0f;
		}

		public void Show()
		{
			currentCorutine = ShowCorutine();
			StartCoroutine(currentCorutine);
		}

		IEnumerator HideCoroutine()
		{
			if(currentCorutine != null)
			{
				StopCoroutine(currentCorutine);
			}

			float seconds = 0;
			while (seconds < fade_seconds)
			{
				tip_fader.alpha = Mathf.Clamp01(tip_fader.alpha - Util.unscaledDeltaTime / fade_seconds);
				seconds += Util.unscaledDeltaTime;
				yield return null;
			}

			tip_fader.alpha = 0;
			tip_fader.gameObject.SetActive(false);
		}

		public void Hide()
		{
			StartCoroutine(HideCoroutine());
		}

		#region IPointerEnterHandler implementation
		public void OnPointerEnter(PointerEventData eventData)
		{
			Show();
		}
		#endregion

		#region IPointerExitHandler implementation

		public void OnPointerExit(PointerEventData eventData)
		{
			Hide();
		}

		#endregion

		#region ISelectHandler implementation

		public void OnSelect(BaseEventData eventData)
		{
			Show();
		}

		#endregion

		#region IDeselectHandler implementation

		public void OnDeselect(BaseEventData eventData)
		{	
			Hide();
		}

		#endregion
	}
}
