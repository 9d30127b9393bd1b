/*
 * Shows a prefab-based save indicator on a canvas and runs autosaves through it. Init builds the
 * indicator hidden at an anchor point, the autosave methods call SaveManager and on success
 * activate the object, and Update deactivates it again once its animation finishes playing. A
 * failed village autosave is logged and flashed to the player, while a failed scene-change
 * autosave is only logged.
 */
using UnityEngine;
using LANDAREL;

public class AutoSaveIndicator : MonoBehaviour {



	// Use this for initialization
	void OnEnable () {
  }


  public static AutoSaveIndicator Init(Canvas landarel_canvas, Vector2 normalised_anchor)
  {
    GameObject canv = GameObject.Instantiate(Resources.Load<GameObject>("autosave_indicator"));
    // Passing false keeps the prefab's local layout instead of preserving its world position.
    // Setting anchors and pivot to the same point pins it there: for example, (1, 0) puts its
    // bottom-right corner at the canvas's bottom-right.
    canv.transform.SetParent(landarel_canvas.transform, false);

    (canv.transform as RectTransform).anchorMin = normalised_anchor;
    (canv.transform as RectTransform).anchorMax = normalised_anchor;
    (canv.transform as RectTransform).pivot = normalised_anchor;

    canv.SetActive(false);
    
    return canv.GetComponent<AutoSaveIndicator>();
  }

  public void AutosaveVillage()
  {
    InGame inst = InGame.Instance;
    try
    {
      SaveManager.Instance.Autosave();
      // Reached only if Autosave returned without throwing.
      ShowIndicatorOnly();
    }
    catch (SerialException exc)
    {
      Debug.LogError(exc.ToString());
      inst.FlashError(exc.Message);
    }
    catch (System.IO.IOException exc)
    {
      Debug.LogError(exc.ToString());
      inst.FlashError(exc.Message);
    }
  }

  public void AutosaveSecret(string next_scene)
  {
    try
    {
      SaveManager.Instance.Autosave(next_scene);
      ShowIndicatorOnly();
    }
    catch (SerialException exc)
    {
      Debug.LogError(exc.ToString());
    }
    catch (System.IO.IOException exc)
    {
      Debug.LogError(exc.ToString());
    }
  }

  public void ShowIndicatorOnly()
  {
    this.gameObject.SetActive(true);
  }
	
	void Update () {
    Animator anim = GetComponent<Animator>();
    if(anim != null)
    {
      // Layer 0's current state at 99% or more of its normalized time counts as finished, and the
      // indicator hides itself.
      if(anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.99f)
      {
        this.gameObject.SetActive(false);
      }
    }
	}
}
