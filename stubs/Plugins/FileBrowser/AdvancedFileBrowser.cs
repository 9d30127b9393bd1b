// Stand-in for the Asset Store file browser that TXT World's barber opens to import a save. There is no
// window to click in: the runner names the file the user picks (AdvancedFileBrowser.chosen_file, set by the
// host's --choose option or a test). Opening the browser then picks that file at once: it is added to
// DemoManager.addedFiles and the window closes again. With no file named, the window stays open.
using System.Collections.Generic;
using UnityEngine;

public class AdvancedFileBrowser : MonoBehaviour
{
    public static string chosen_file;
    public GameObject myWindow;

    public void OpenFileBrowser()
    {
        if (myWindow == null)
        {
            myWindow = new GameObject("File Browser Window");
            myWindow.transform.parent = transform;
        }
        myWindow.SetActive(true);
        if (chosen_file != null)
        {
            DemoManager.addedFiles.Add(chosen_file);
            myWindow.SetActive(false);
        }
    }
}

public class DemoManager : MonoBehaviour
{
    public static List<string> addedFiles = new List<string>();
}
