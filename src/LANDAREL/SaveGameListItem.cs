/*
 * A row for one save in the load list. It reports a fixed height of 185 and writes the header's
 * village name, autosave marker, game date and real date into named child Texts.
 */
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;

namespace LANDAREL {
	public class SaveGameListItem : ListViewItem, IListViewItemHeight {
		public const int ITEM_HEIGHT = 185;

		public float Height {
			get {
				return ITEM_HEIGHT;
			}
		}

		public void SetData(SaveHeader header) {
			transform.Find("village_name").GetComponent<Text>().text = header.VillageName;
			transform.Find("indicator").GetComponent<Text>().text = header.is_autosave ? "(Auto)" : string.Empty;
			transform.Find("game_date").GetComponent<Text>().text = header.GameDate;
			transform.Find("real_date").GetComponent<Text>().text = header.RealDate;
		}
	}
}
