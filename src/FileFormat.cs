/*
 * Serializable description of a file format: name, icon, inspector visibility and image flag.
 */
using UnityEngine;

[System.Serializable]
public class FileFormat {
    public string formatName;
    public Sprite icon;
    public bool showInInspector = true;
    public bool isImage;
}
