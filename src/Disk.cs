/*
 * Serializable record pairing a disk's name and path with its sprite, text label, icon, item and
 * bookmark flag.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Disk {
    public string name;
    public string path;
    public Sprite image;
    public Text text;
    public Image icon;
    public Item it;
    public bool isBookMark;
}
