/*
 * Each frame, swaps a help image between keyboard and gamepad sprites to match the input type
 * recorded on InputModuleActionAdapter, and hides it for any other type. Disabling the component
 * also hides the image.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

[RequireComponent(typeof(Image))]
public class ButtonHelp : MonoBehaviour {
  Image image;
	void Awake () {
    this.image = GetComponent<Image>();
	}

  void OnEnable()
  {
  }

  void OnDisable()
  {
    this.image.enabled = false;
  }

  public Sprite key_help;
  public Sprite pad_help;
  // Update is called once per frame
  void Update () {
    if(InputModuleActionAdapter.button_help_type == BindingSourceType.KeyBindingSource)
    {
      this.image.enabled = true;
      this.image.sprite = key_help;
    }
    else if(InputModuleActionAdapter.button_help_type == BindingSourceType.DeviceBindingSource)
    {
      this.image.enabled = true;
      this.image.sprite = pad_help;
    }
    else
    {
      this.image.enabled = false;
    }
  }
}
