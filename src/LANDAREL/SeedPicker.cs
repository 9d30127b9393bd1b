/*
 * Lists the human player's seed inventory in a ListView and shows details of the picked seed,
 * publishing the choice through the static field current. On enable it fetches the player and, at
 * the end of the frame, rebuilds the list from the PlantSpecies entries. Selecting an item copies
 * that entry's species into current. An empty inventory clears current, shows an out-of-seeds
 * message and disables the OK button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UIWidgets;
using LANDAREL.UI;

namespace LANDAREL
{
	[AddComponentMenu("LandaRel/UI/Seed Picker")]
	public class SeedPicker : MonoBehaviour
	{
		[HideInInspector]
		public Player player;
		/// <summary>
		/// Static, so the chosen species can be read without a reference to this picker; null means
		/// nothing is chosen.
		/// </summary>
		public static PlantSpecies current;

		public ListView list_view;
		public Text seed_detail;
		public AnimatedButton ok_button;

		/// <summary>
		/// Reused buffer filled by FilterInventoryByType; list indices map one-to-one onto its
		/// entries.
		/// </summary>
		List<InventoryEntry> entries = new List<InventoryEntry>();

		void OnEnable()
		{
			player = InGame.Instance.human_player;

			StartCoroutine(FillList());
		}

		IEnumerator FillList()
		{
			yield return new WaitForEndOfFrame();

			list_view.Clear();
			player.FilterInventoryByType<PlantSpecies>(entries);
			for (int i = 0; i < entries.Count; i++)
			{
				// Each row shows the species name and, in smaller text on the next line, the
				// count, for example a name followed by "  x3".
				list_view.Add(string.Format("{0}<size=40>\n  x{1}</size>", (entries[i].definition as PlantSpecies).ui_name, entries[i].count));
			}
			list_view.OnSelect.AddListener(OnSelect);

			if (entries.Count > 0)
			{
				list_view.Select(0);
				ok_button.interactable = true;
			}
			else
			{
				OnDeselect();
				ok_button.interactable = false;
			}
		}

		void OnSelect(int idx, ListViewItem item)
		{
			current = entries[idx].definition as PlantSpecies;
			if (current)
			{
				seed_detail.text = string.Format("<size=60>{0}</size>\n\n{1}", current.ui_name, current.detail_text);
			}
			else
			{
				OnDeselect();
			}
		}

		void OnDeselect()
		{
			current = null;
			seed_detail.text = "You're out of seeds.\n\nSome buried treasure chests contain seeds.";
		}
	}
}
