/*
 * A custom-height list of save headers; each row is filled by the item's own SetData.
 */
using UnityEngine;
using UIWidgets;

namespace LANDAREL {
	public class SaveGameListView : ListViewCustomHeight<SaveGameListItem, SaveHeader> {
		protected override void SetData(SaveGameListItem component, SaveHeader item) {
			component.SetData(item);
		}
	}
}
