/*
 * Serializable entry for one file. The constructor sets only its name, format and path, leaving
 * the UI icon and label null until they are assigned elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class FileItem {
    public string fName;
    public string fPath;
    public string fFormat;
    public Image icon;
    public Text nameObject;
    public bool imageLoaded;

    public FileItem (string name, string format, string path) {
        fFormat = format;
        fName = name;
        fPath = path;
    }
    
}
