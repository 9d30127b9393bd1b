/*
 * Metadata written at the start of a save and shown in the save list. The constructor records the
 * current version, the next save count, the village name and the physics frame count, and the
 * read-only properties turn these into display strings. save_name and modified_date are outside
 * the proto contract. MakeBaseFileName builds a file name from a cleaned-up village name and a
 * timestamp.
 */
using System;
using System.Text.RegularExpressions;
using ProtoBuf;
using UnityEngine;

namespace LANDAREL
{
    [ProtoContract]
    public class SaveHeader : UIWidgets.IItemHeight
    {
        public const int HEADER_TAG = 0;
        private const int CURRENT_MAJOR_VER = 3;
        private const int CURRENT_MINOR_VER = 0;

        public string save_name;
        public DateTime modified_date;

        [ProtoMember(1)]
        public string game = "landarel";

        [ProtoMember(2)]
        public int major_ver;

        [ProtoMember(3)]
        public int minor_ver;

        [ProtoMember(4)]
        public int save_count;

        [ProtoMember(5)]
        public string level_scene_name;

        [ProtoMember(6)]
        public string village_name;

        [ProtoMember(7)]
        public int physics_frame_count;

        [ProtoMember(8)]
        public bool is_autosave;

        [ProtoMember(9)]
        public string game_date_override;

        public SaveHeader()
        {
        }

        public SaveHeader(SaveManager mgr, string scene_name)
        {
            level_scene_name = scene_name;
            major_ver = CURRENT_MAJOR_VER;
            minor_ver = CURRENT_MINOR_VER;
            // Example: loading a save with count 4 and then saving gives 5. With no earlier load,
            // the count starts at 1.
            save_count = mgr.last_load == null ? 1 : mgr.last_load.save_count + 1;
            village_name = mgr.village_name;
            physics_frame_count = InGame.Instance.PhysicsFrameCount + 1;
        }

        public float Height
        {
            // Fixed row height for the UIWidgets list; assignments are ignored.
            get { return 185f; }
            set { }
        }

        public bool IsCompatible
        {
            // Only the major version must match, so any minor version is accepted.
            get { return major_ver == CURRENT_MAJOR_VER; }
        }

        public string VillageName
        {
            get
            {
                if (!string.IsNullOrEmpty(village_name))
                    return !level_scene_name.Contains("landarel") ? village_name + "?" : village_name;
                return save_name;
            }
        }

        public string GameDate
        {
            get
            {
                // A stored override text is used instead of the date derived from the frame count.
                if (string.IsNullOrEmpty(game_date_override))
                    return new GameCalendar(physics_frame_count).DateText;
                return game_date_override;
            }
        }

        public string RealDate
        {
            get
            {
                return string.Format("{0:D4}-{1:D2}-{2:D2}   {3}", modified_date.Year, modified_date.Month, modified_date.Day, modified_date.ToShortTimeString());
            }
        }

        public static string ValidateVillageName(string name)
        {
            // Returns an error message, or null if the name is acceptable. Whitespace-only names
            // fail, and the 20-character limit counts the untrimmed length.
            if (name.Trim().Length == 0)
                return "Enter a name";
            if (name.Length > 20)
                return "Name too long";
            return null;
        }

        public static string MakeBaseFileName(string village, DateTime save_date)
        {
            if (string.IsNullOrEmpty(village))
            {
                Debug.LogWarning("Village name unset, probably started from outside main menu. Randomising...");
                village = FaerieNames.MakeTownName();
                SaveManager.Instance.village_name = village;
            }

            string base_name = village.ToLowerInvariant().Trim();
            base_name = Regex.Replace(base_name, "[^a-z0-9-]", "_");
            // Example: "Oak Hollow!" becomes "oak hollow!", then "oak_hollow_", and then a hyphen
            // and 17 timestamp digits are appended.
            base_name = base_name.Substring(0, base_name.Length <= 20 ? base_name.Length : 20);
            return string.Format("{0}-{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D2}{7:D3}", base_name, save_date.Year, save_date.Month, save_date.Day, save_date.Hour, save_date.Minute, save_date.Second, save_date.Millisecond);
        }
    }
}
