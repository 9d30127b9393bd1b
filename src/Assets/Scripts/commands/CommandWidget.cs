/*
 * UI marker floating above a PlayerCommand that shows its icon and a progress fill coloured by the
 * resource being supplied, with a button that cancels the command. Set binds a command and shows
 * the widget, and Update hides it through Unset once the command is null, cancelled or complete.
 */
using UnityEngine;
using LANDAREL;
using UnityEngine.UI;

namespace LANDAREL {
	[AddComponentMenu("LandaRel/Commands/Command Widget")]
	public class CommandWidget : MonoBehaviour {
		public Vector3 offset;
		public Image fill;
		public Image command_image;
		public Button button;
		public Color labour_progress_color;
		
		[HideInInspector]
		public PlayerCommand wo;
		
		void Start() {
			
		}
		
		/// <summary>
		/// True only while the widget is shown and bound to an uncancelled command.
		/// </summary>
		public bool IsSet() {
			return gameObject.activeSelf && wo!=null && !wo.cancelled;			
		}
		
		public string Set(PlayerCommand order) {
			wo = order;
			transform.position = wo.GetPosition();			
			transform.position += offset;
			
			gameObject.SetActive(true);
			
			// Listeners are cleared first so a reused widget doesn't stack cancel handlers.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(CancelClicked);
			return null;
		}
		
		public void CancelClicked() {
			this.wo.cancelled = true;
			Unset();
		}
		
		public void Unset() {
			 gameObject.SetActive(false);
			 wo = null;
		}
		
		// Update is called once per frame
		public void Update () {
			if (wo==null || wo.cancelled) {
				Unset();
			} else {
				if (!wo.IsComplete()) {
					// update UI each frame 
					int ress_i = (int) wo.ui_resource;
					
					// fill in with the appropriate color
					if (ress_i < 4) {
						// Resource indices below 4 take their colour from the stockpile resource
						// table; any other value uses labour_progress_color.
						this.fill.color = Stockpile.resource_types[ress_i].progress_color;	
					} else {
						fill.color = labour_progress_color;
					}
						
					// fill the meter towards the amount of the resource added				
					fill.fillAmount = wo.ui_fill;				
					command_image.sprite = wo.command_icon;		
				} else {
					Unset();
				}
			}
		}
	}
}
