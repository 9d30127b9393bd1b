using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LANDAREL {
	// Starts games: a new one (the level scene, then the generation messages with the seed) or one from a save file.
	// Save files (in persistentDataPath/saves) begin with a length-prefixed SaveHeader (SaveHeader.HEADER_TAG).
	// It lives across scene loads.
	public class SaveManager : MonoBehaviour {
		public const string LEVEL_SCENE = "landarel_level";
		public const string LEVEL_PREFIX = "landarel_lev";
		const string EXTENSION = ".sav";

		static SaveManager instance;
		public static SaveManager Instance {
			get {
				if (instance == null) {
					var obj = new GameObject("save_manager");
					DontDestroyOnLoad(obj);
					instance = obj.AddComponent<SaveManager>();
				}
				return instance;
			}
		}

		public string village_name;
		public SaveHeader last_load;
		public bool was_credits_load;

		uint? pending_seed;

		static string SaveDir {
			get {
				string dir = Path.Combine(Application.persistentDataPath, "saves");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		static string PathFor(string save_name) {
			return Path.Combine(SaveDir, save_name + EXTENSION);
		}

		void OnEnable() {
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		void OnDisable() {
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		void OnDestroy() {
			if (instance == this) {
				instance = null;
			}
		}

		////////////////////////////////////////////////////////////
		/// NEW GAME
		////////////////////////////////////////////////////////////
		public void StartNewGame(string village, uint rng_seed) {
			village_name = village;
			last_load = null;
			was_credits_load = false;
			pending_seed = rng_seed;
			SceneManager.LoadScene(LEVEL_SCENE);
		}

		void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
			if (pending_seed.HasValue && scene.name.StartsWith(LEVEL_PREFIX)) {
				uint seed = pending_seed.Value;
				pending_seed = null;
				GenerateLevel(seed);
			}
		}

		// What the level scene's objects do on a new game, in order, as messages to everything under SaveRoot.
		// The generators draw from UnityEngine.Random, so it is seeded here: one seed, one level.
		public void GenerateLevel(uint rng_seed) {
			GameObject root = SaveRoot.Instance.gameObject;
			UnityEngine.Random.InitState(unchecked((int)rng_seed));
			root.BroadcastMessage("BeforeLevelGeneration", rng_seed, SendMessageOptions.DontRequireReceiver);
			root.BroadcastMessage("DoLevelGeneration", rng_seed, SendMessageOptions.DontRequireReceiver);
			root.BroadcastMessage("AfterLevelGeneration", SendMessageOptions.DontRequireReceiver);
		}

		////////////////////////////////////////////////////////////
		/// SAVE FILES
		////////////////////////////////////////////////////////////
		public List<SaveHeader> ListDirectory() {
			var headers = new List<SaveHeader>();
			foreach (var file in Directory.GetFiles(SaveDir, "*" + EXTENSION)) {
				try {
					using (var stream = File.OpenRead(file)) {
						var header = ReadHeader(stream);
						header.save_name = Path.GetFileNameWithoutExtension(file);
						header.modified_date = File.GetLastWriteTime(file);
						headers.Add(header);
					}
				}
				catch (Exception exc) {
					Debug.LogWarning("Skipping unreadable save " + file + ": " + exc.Message);
				}
			}
			headers.Sort((a, b) => b.modified_date.CompareTo(a.modified_date));
			return headers;
		}

		public string FindMostRecentSave() {
			var headers = ListDirectory();
			return headers.Count > 0 ? headers[0].save_name : null;
		}

		public Stream OpenForLoad(string save_name) {
			return File.OpenRead(PathFor(save_name));
		}

		public Stream OpenForSave(string save_name) {
			return File.Create(PathFor(save_name));
		}

		public static void Delete(string save_name) {
			File.Delete(PathFor(save_name));
		}

		static SaveHeader ReadHeader(Stream stream) {
			var header = Serializer.DeserializeWithLengthPrefix<SaveHeader>(stream, PrefixStyle.Base128, SaveHeader.HEADER_TAG);
			if (header == null || header.game != "landarel") {
				throw new SerialException("Not a LANDAREL save file");
			}
			if (!header.IsCompatible) {
				throw new SerialException(string.Format("Save file version {0}.{1} is not compatible", header.major_ver, header.minor_ver));
			}
			return header;
		}

		public void Save(Stream stream) {
			Write(stream, new SaveHeader(this, SceneDependency.GetLoadedSceneWithPrefix(LEVEL_PREFIX)));
		}

		// The village, to a new file marked as an autosave; with a next scene, it is the scene to come back from.
		public void Autosave() {
			Autosave(null);
		}

		public void Autosave(string next_scene) {
			var header = new SaveHeader(this, next_scene ?? SceneDependency.GetLoadedSceneWithPrefix(LEVEL_PREFIX));
			header.is_autosave = true;
			using (var stream = OpenForSave(SaveHeader.MakeBaseFileName(village_name, DateTime.Now) + "-auto")) {
				Write(stream, header);
			}
		}

		// The header, then the objects under SaveRoot (issue #14).
		void Write(Stream stream, SaveHeader header) {
			try {
				Serializer.SerializeWithLengthPrefix(stream, header, PrefixStyle.Base128, SaveHeader.HEADER_TAG);
			}
			finally {
				stream.Close();
			}
		}

		// Reads and checks the header, then loads its scene (the objects under SaveRoot: issue #14).
		public void StartLoad(Stream stream) {
			SaveHeader header;
			try {
				header = ReadHeader(stream);
			}
			finally {
				stream.Close();
			}
			last_load = header;
			village_name = header.village_name;
			was_credits_load = false;
			pending_seed = null;
			SceneManager.LoadScene(header.level_scene_name);
		}

		// Back from a door's scene: the autosave made on the way out. Back from TXT World's won gauntlet, the
		// village's credits roll (InGame starts in the credits mode).
		public void LoadToPreviousSceneDoor(ModalPopupStack popups) {
			MainMenu.LoadLastSave(popups, FindMostRecentSave());
			was_credits_load = PermaState.won_gauntlet;
		}
	}
}
