/*
 * Serializable entry for one folder. The constructor sets only the name and path, leaving the UI
 * references unset.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class FolderItem {
    public string fName;
    public string fPath;
    public Image icon;
    public Text nameObject;
    public RectTransform obj;

    public FolderItem (string name, string path) {
        fName = name;
        fPath = path;
    }
}
