/*
 * Drives a modal save/load popup built on a SaveGameListView. On enable it finds the list view
 * and, at the end of that frame, fills it with the headers from SaveManager.ListDirectory. When
 * show_new_save_entry is set, it first inserts a placeholder "new file" header. Load, Save and
 * Delete act on the selected item and return early when SelectedIndex is -1. ConfirmSave and
 * ConfirmDelete put a confirmation dialog on popup_stack in front of Save and Delete, and stream
 * or serialization errors are shown through the parent ModalPopupStack's FlashError instead of
 * propagating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LANDAREL.UI;
using LANDAREL.Core;
using LANDAREL;

namespace LANDAREL
{
	public class SaveLoadMenu : ModalPopup
	{
		/// <summary>
		/// Found by the child name "ListView" in OnEnable; every other method assumes that lookup
		/// has already run.
		/// </summary>
		SaveGameListView list_view = null;

		/// <summary>
		/// When true, Populate puts a placeholder header at index 0, and ConfirmSave and
		/// ConfirmDelete treat index 0 as that placeholder.
		/// </summary>
		public bool show_new_save_entry = false;

		protected override void OnEnable()
		{
			base.OnEnable();

			list_view = transform.FindChild("ListView").GetComponent<SaveGameListView>();

			// Populate runs as a coroutine so that it can wait until the end of the frame before
			// touching the list.
			StartCoroutine(Populate());
		}

		public IEnumerator Populate()
		{
			// Defers the fill until the end of the current frame, after OnEnable has returned.
			yield return new WaitForEndOfFrame();

			// Gather saved file headers
			List<SaveHeader> headers = SaveManager.Instance.ListDirectory();

			// Add a fake menu item for esaving a new file
			if (show_new_save_entry)
			{
				// The placeholder describes the running game: the loaded level scene with the
				// "landarel_lev" prefix, the current physics frame count and the current time. Its
				// save_name is left as the SaveHeader constructor sets it.
				var new_entry = new SaveHeader();
				new_entry.village_name = " - NEW FILE - ";
				new_entry.level_scene_name = SceneDependency.GetLoadedSceneWithPrefix("landarel_lev");
				new_entry.physics_frame_count = InGame.Instance.PhysicsFrameCount;
				new_entry.modified_date = DateTime.Now;

				// Inserted at index 0 so the placeholder is listed first and is the item selected
				// by default below.
				headers.Insert(0, new_entry);
			}

			// Set file headers as data source
			list_view.DataSource = new UIWidgets.ObservableList<SaveHeader>(headers);

			// Select first slot
			if(list_view.DataSource.Count > 0)
			{
				// Selecting index 0 when the list is not empty means Load, Save and ConfirmSave
				// have a selection straight away.
				list_view.Select(0);

				// Set auto-selection
				EventSystem.current.firstSelectedGameObject = EventSystem.current.currentSelectedGameObject;

			}
			else
			{
				// With no entries, focus goes to the list view itself so that navigation input
				// still has a target.
				EventSystem.current.SetSelectedGameObject(list_view.gameObject);
				EventSystem.current.firstSelectedGameObject = list_view.gameObject;
			}

			yield return null;
		}

		/// <summary>
		/// Static so it can serve as a row renderer. It fills the named child Text components of
		/// one row from a header, and each child path must exist under item_root.
		/// </summary>
		public static void FillListItem(Transform item_root, SaveHeader header)
		{
			item_root.gameObject.name = header.save_name;
			item_root.Find("village_name").GetComponent<Text>().text = header.VillageName;
			item_root.Find("indicator").GetComponent<Text>().text = header.is_autosave ? "(Auto)" : string.Empty;
			item_root.Find("game_date").GetComponent<Text>().text = header.GameDate;
			item_root.Find("real_date").GetComponent<Text>().text = header.RealDate;
		}

		public void Load()
		{
			// The popup stack is expected on this popup's parent transform.
			var my_popups = transform.parent.GetComponent<ModalPopupStack>();

			// Check for list item being selected
			if (list_view.SelectedIndex == -1)
			{
				return;
			}

			// Declared outside the try so that finally can close it when StartLoad or Push throws.
			Stream save_stream = null;
			bool success = false;
			try
			{
				string save_name = list_view.SelectedItem.save_name;

				save_stream = SaveManager.Instance.OpenForLoad(save_name);
				// The stream is not closed on success; it stays open for the load that StartLoad
				// begins.
				SaveManager.Instance.StartLoad(save_stream);
				my_popups.Push("loading");
				// Set only after every step has succeeded. Any exception leaves it false, so
				// finally closes the stream.
				success = true;
			}
			catch (System.IO.IOException)
			{
				my_popups.FlashError("Couldn't open file");
			}
			catch (SerialException ex)
			{
				my_popups.FlashError(ex.Message);
			}
			finally
			{
				if (!success)
				{
					if (save_stream != null)
						save_stream.Close();
				}
			}
		}

		public string GetBaseNameToSave()
		{
			InputField filename_box = transform.Find("vertlayout/input_filename").GetComponent<InputField>();
			return filename_box.text;
		}

		public void Save()
		{
			var my_popups = transform.parent.GetComponent<ModalPopupStack>();

			// Check for list item being selected
			if (list_view.SelectedIndex == -1)
			{
				return;
			}

			// Save to selected item file name
			try
			{
				string save_name;
				// Index 0 counts as a new file. A fresh base name is built from the village name
				// and the current time instead of reusing a save name.
				if (list_view.SelectedIndex == 0)
				{
                    save_name = SaveHeader.MakeBaseFileName(SaveManager.Instance.village_name, DateTime.Now);
				}
				else
				{
					save_name = list_view.SelectedItem.save_name;
				}
				
				Stream save_stream = SaveManager.Instance.OpenForSave(save_name);
				SaveManager.Instance.Save(save_stream);

				my_popups.FlashInfo("Saved");
				// Pops two popups off the stack: this menu and the one beneath it.
				my_popups.Pop();
				my_popups.Pop();
			}
			catch (System.IO.IOException ex)
			{
				my_popups.FlashError(ex.Message);
			}
			catch (SerialException ex)
			{
				my_popups.FlashError(ex.Message);
			}
		}

		public void ConfirmSave()
		{
			// The placeholder slot overwrites nothing, so it saves at once; any other slot asks
			// for confirmation first.
			if (list_view.SelectedIndex == 0 && show_new_save_entry)
			{
				Save();
			}
			else
			{
				popup_stack.PushConfirmDialog(string.Format("Are you sure you want to overwrite {0}?", list_view.SelectedItem.save_name),
					() => { Save(); });
			}
		}

		public void ConfirmDelete()
		{
			// There is nothing to delete when no item is selected or when the selection is the
			// placeholder.
			if(list_view.SelectedIndex == -1 || (show_new_save_entry && list_view.SelectedIndex == 0))
			{
				return;
			}
			popup_stack.PushConfirmDialog(string.Format("Are you sure you want to delete {0}?", list_view.SelectedItem.save_name),
				() => { Delete(); }
			);
		}

		/// <summary>
		/// Delete the selected save file.
		/// </summary>
		public void Delete()
		{
			// Check for list item being selected
			if (list_view.SelectedIndex == -1)
			{
				return;
			}
			var save_name = list_view.SelectedItem.save_name;
			// SaveManager.Delete is called statically, unlike the Instance calls used for loading
			// and saving.
			SaveManager.Delete(save_name);
		}
	}
}
