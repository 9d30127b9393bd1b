using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

//what the player found and unlocked, kept across games in a save file; loaded the first time it is used
public static class PermaState {
	//TXT World
	public static bool used_second_door, found_super_soapstone, found_watch, found_time_mushyn, found_bridge, found_sword, found_megasword;
	public static bool hint_fish_known, found_compass, found_bombs, alarm_off, found_demons, found_spaxris_2, found_soapstone, found_snake;
	public static bool found_candle, found_boots, won_gauntlet, tips_unlocked, me2_save_active;
	public static int max_gems = 30;
	public static int since_dragon, since_cathedral, since_frog;
	public static List<int> word_as = new List<int>();
	public static List<int> word_bs = new List<int>();
	public static List<int> words_owned = new List<int>();
	public static List<int> found_keys = new List<int>();
	public static float[] face_color = new float[] { 1, 0.8f, 0.6f };
	public static bool[] dudes_alive = new bool[10];
	public static bool[] dudes_recruited = new bool[10];
	public static Dictionary<string, bool> tips_shown = new Dictionary<string, bool>();
	//Biker Chicks
	public static bool chicks_initialized, legendary_permalocked;
	public static bool[] chicks_locked = new bool[52];

	static PermaState() {
		load();
	}

	public static string path() {
		return Path.Combine(Application.persistentDataPath, "permastate.json");
	}

	//writes the save file (force: the callers that must not lose it pass true; every save is written at once)
	public static void save(bool force = false) {
		File.WriteAllText(path(), MiniJSON.jsonEncode(Serialization.StaticFields.save(typeof(PermaState))));
	}

	public static void load() {
		if (!File.Exists(path())) return;
		Hashtable table = MiniJSON.jsonDecode(File.ReadAllText(path())) as Hashtable;
		if (table != null) Serialization.StaticFields.load(typeof(PermaState), table);
	}
}
