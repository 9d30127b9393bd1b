/*
 * A Player bumping the barber opens a face-colour menu; choosing a numbered colour or a random one
 * copies that palette entry into palette slot 17 and persists it in PermaState.face_color. The
 * import option stores this barber in the static barber field and opens the file browser.
 * finishImportingME2Save must then be called once DemoManager.addedFiles holds the chosen path. It
 * reads the save, derives a face colour from its SkinTone parameter, copies ten alive and ten
 * recruited flags into PermaState and shows a welcome menu, and every result is shown through
 * SoapstoneMenu.menu, which each callback clears.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDAREL;

namespace TXTWorld
{
  public class Barber:TXTEntity
  {
    /// <summary>
    /// Holds the barber between beginImportingME2Save and finishImportingME2Save;
    /// finishImportingME2Save sets it back to null.
    /// </summary>
    public static Barber barber;

    /// <summary>
    /// Path of the last imported save, taken from the first added file.
    /// </summary>
    public static string savepath;

    public Barber (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public void beginImportingME2Save () {
      barber = this;
      GameObject.Find ("FileBrowserSystemController").GetComponent<AdvancedFileBrowser> ().OpenFileBrowser ();
    }

    /// <summary>
    /// True while the file browser window object is active; reads the same controller that
    /// beginImportingME2Save opens.
    /// </summary>
    public static bool FileDialogVisible {
      get {
        return GameObject.Find ("FileBrowserSystemController").GetComponent<AdvancedFileBrowser> ().myWindow.activeSelf;
      }
    }

    public void finishImportingME2Save () {
      // Only the first added file is used, and the list is cleared so a later import does not
      // reuse it; indexing an empty list here throws.
      savepath = DemoManager.addedFiles [0];
      DemoManager.addedFiles.Clear ();
      barber = null;
      Gibbed.MassEffect3.FileFormats.SaveFile me_save;
      // Any exception from opening or parsing the file ends the import with an error menu before
      // PermaState is touched.
      try {
        me_save = Gibbed.MassEffect3.FileFormats.SaveFile.Read (new System.IO.FileStream (savepath, System.IO.FileMode.Open));
      } catch (System.Exception) {
        string prompt = "Could not import character data from save file.";
        TXTMenu.MenuCallback error_callback = delegate(string option) {
          SoapstoneMenu.menu = null;
        };
        List<string> error_options = new List<string> (new string[] {
          "Oh no!"
        });
        SoapstoneMenu.menu = new TXTMenu (prompt, error_callback, error_options);
        return;
      }
      foreach (Gibbed.MassEffect3.FileFormats.Save.MorphHead.VectorParameter vector_param in me_save.Player.Appearance.MorphHead.VectorParameters) {
        if (vector_param.Name == "SkinTone") {
          Color skin_color = new Color (vector_param.Value.R, vector_param.Value.G, vector_param.Value.B);
          // Blends the save's skin tone toward fixed values: red is weighted one part save to two
          // parts of 1.0, while green and blue are averaged with 0.9 and 0.6; a save tone of (0.4,
          // 0.3, 0.2) gives (0.8, 0.6, 0.4).
          skin_color.r = (skin_color.r + 2.0f) / 3.0f;
          skin_color.g = (skin_color.g + 0.9f) / 2.0f;
          skin_color.b = (skin_color.b + 0.6f) / 2.0f;
          // Slot 17 is the same slot the menu choice writes; if several SkinTone entries exist,
          // the last one wins.
          room.txt.text.clut [17] = skin_color;
          PermaState.face_color = new float[] {
            skin_color.r,
            skin_color.g,
            skin_color.b
          };
        }
      }
      if(PermaState.used_second_door){
        room.txt.sounds.play ("barber IRL");
      } else {
        room.txt.sounds.play ("barber");
      }
      // Alive flags are the negation of their plot flags, recruited flags are copied as they are,
      // and each array slot is paired with its own fixed plot index.
      PermaState.me2_save_active = true;
      PermaState.dudes_alive [0] = !me_save.Plot.BoolVariables [197];
      PermaState.dudes_alive [1] = !me_save.Plot.BoolVariables [201];
      PermaState.dudes_alive [2] = !me_save.Plot.BoolVariables [195];
      PermaState.dudes_alive [3] = !me_save.Plot.BoolVariables [203];
      PermaState.dudes_alive [4] = !me_save.Plot.BoolVariables [205];
      PermaState.dudes_alive [5] = !me_save.Plot.BoolVariables [200];
      PermaState.dudes_alive [6] = !me_save.Plot.BoolVariables [204];
      PermaState.dudes_alive [7] = !me_save.Plot.BoolVariables [196];
      PermaState.dudes_alive [8] = !me_save.Plot.BoolVariables [198];
      PermaState.dudes_alive [9] = !me_save.Plot.BoolVariables [202];
      PermaState.dudes_recruited [0] = me_save.Plot.BoolVariables [35];
      PermaState.dudes_recruited [1] = me_save.Plot.BoolVariables [39];
      PermaState.dudes_recruited [2] = me_save.Plot.BoolVariables [33];
      PermaState.dudes_recruited [3] = me_save.Plot.BoolVariables [41];
      PermaState.dudes_recruited [4] = me_save.Plot.BoolVariables [43];
      PermaState.dudes_recruited [5] = me_save.Plot.BoolVariables [38];
      PermaState.dudes_recruited [6] = me_save.Plot.BoolVariables [42];
      PermaState.dudes_recruited [7] = me_save.Plot.BoolVariables [34];
      PermaState.dudes_recruited [8] = me_save.Plot.BoolVariables [36];
      PermaState.dudes_recruited [9] = me_save.Plot.BoolVariables [40];
      PermaState.save ();
      // The welcome menu is built only after the imported state has been saved.
      string prompt2 = "Welcome back, Cdr. " + me_save.Player.FirstName + " Shepard!";
      TXTMenu.MenuCallback callback2 = delegate(string option) {
        SoapstoneMenu.menu = null;
      };
      List<string> options2 = new List<string> (new string[] {
        "It's good to be back!"
      });
      SoapstoneMenu.menu = new TXTMenu (prompt2, callback2, options2);
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p == null) {
        return;
      }
      room.txt.latest_key = default(KeyCode);
      p.eat_bump = true;
      string prompt = "Welcome to the TXT World character creator! Please choose a face color:";
      List<string> options = new List<string> ();
      options.Add ("\\0 Liquorice");
      options.Add ("\\1 Blueberry Pie");
      options.Add ("\\2 Woodland Meadow");
      options.Add ("\\3 Lapis Lazuli");
      options.Add ("\\4 Pomegranate");
      options.Add ("\\5 Lilac");
      options.Add ("\\6 Cappuccino");
      options.Add ("\\7 Rainstorm");
      options.Add ("\\8 Moonlit Walk");
      options.Add ("\\9 Hyacinth");
      options.Add ("\\10 Key Lime Pie");
      options.Add ("\\11 Tahitian Tide");
      options.Add ("\\12 Orange Potato");
      options.Add ("\\13 Rose Quartz");
      options.Add ("\\14 Summer Lemon");
      options.Add ("\\15 Vanilla Snowflake");
      options.Add ("Randomize appearance");
      options.Add ("Import Mass Effect 2 Save");
      options.Add ("Cancel");
      // The callback clears the menu first, so Cancel or a null option leaves no menu open.
      SoapstoneMenu.menu = new TXTMenu (prompt, delegate(string option) {
        SoapstoneMenu.menu = null;
        if (option == "Cancel" || option == null) {
          return;
        }
        if (option == "Import Mass Effect 2 Save") {
          beginImportingME2Save ();
          return;
        }
        int chosen;
        if (option != "Randomize appearance") {
          // Reads the number between the leading backslash and the first space: "\12 Orange
          // Potato" has its space at index 3, so Substring(1, 2) gives "12".
          chosen = System.Convert.ToInt32 (option.Substring (1, option.IndexOf (" ") - 1));
        } else {
          // Redraws while the drawn slot's colour equals the current face colour in slot 17, so a
          // random choice differs from the present face.
          do {
            chosen = InputHandler.rand (16);
          } while(room.txt.text.clut [chosen] == room.txt.text.clut [17]);
        }
        var c = room.txt.text.clut [chosen];
        PermaState.face_color = new float[] {
          c.r,
          c.g,
          c.b
        };
        room.txt.text.clut [17] = new Color (c.r, c.g, c.b);
        PermaState.save ();
        if(PermaState.used_second_door){
          room.txt.sounds.play ("barber IRL");
        } else {
          room.txt.sounds.play ("barber");
        }
      }, options);
    }
  }
}
