using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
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
			pending_objects = null;
			SceneManager.LoadScene(LEVEL_SCENE);
		}

		void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
			if (pending_objects != null && scene.name.StartsWith(LEVEL_PREFIX)) {
				var records = pending_objects;
				pending_objects = null;
				RestoreObjects(records);
			}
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

		// A broken or foreign file is a SerialException, as the menus expect.
		static SaveHeader ReadHeader(Stream stream) {
			SaveHeader header;
			try {
				header = (SaveHeader)Model.DeserializeWithLengthPrefix(stream, null, typeof(SaveHeader), PrefixStyle.Base128, SaveHeader.HEADER_TAG);
			}
			catch (Exception exc) when (!(exc is IOException) || exc is EndOfStreamException) {
				throw new SerialException("Save file is damaged: " + exc.Message);
			}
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
			Write(OpenForSave(SaveHeader.MakeBaseFileName(village_name, DateTime.Now) + "-auto"), header);
		}

		////////////////////////////////////////////////////////////
		/// THE FILE: the header, then one record per object under SaveRoot, parents before children
		////////////////////////////////////////////////////////////
		[ProtoContract]
		class SavedObject {
			[ProtoMember(1)] public string path;	// GameObjectPath text: the object may not be made yet when it is read
			[ProtoMember(2)] public string prefab_key;
			[ProtoMember(3)] public Vector3 local_position;
			[ProtoMember(4)] public Quaternion local_rotation;
			[ProtoMember(5)] public Vector3 local_scale;
			[ProtoMember(6)] public bool active;
			[ProtoMember(7)] public List<SavedComponent> components = new List<SavedComponent>();
		}

		// One SaveableMonoBehaviour: its type, its key among its kind on the object, and its protobuf body.
		[ProtoContract]
		class SavedComponent {
			[ProtoMember(1)] public string type;
			[ProtoMember(2)] public int key;
			[ProtoMember(3)] public byte[] body;
		}

		static RuntimeTypeModel model;
		static RuntimeTypeModel Model {
			get {
				if (model == null) {
					model = MakeModel();
				}
				return model;
			}
		}

		static RuntimeTypeModel MakeModel() {
			var m = RuntimeTypeModel.Create();
			m.Add(typeof(Color), false).SetSurrogate(typeof(ColorSurrogate));
			m.Add(typeof(Quaternion), false).SetSurrogate(typeof(QuaternionSurrogate));
			m.Add(typeof(Vector2), false).Add("x", "y");
			m.Add(typeof(Vector3), false).Add("x", "y", "z");
			m.SetSurrogate<GameObjectPath, string>(PathText, GameObjectPath.Parse);
			// The commands' own members reuse the base's tags (10), so each command type is a subtype message.
			var commands = new List<Type>();
			foreach (var type in typeof(PlayerCommand).Assembly.GetTypes()) {
				if (type.BaseType == typeof(PlayerCommand)) {
					commands.Add(type);
				}
			}
			commands.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
			for (int i = 0; i < commands.Count; i++) {
				m[typeof(PlayerCommand)].AddSubType(100 + i, commands[i]);
			}
			return m;
		}

		static string PathText(GameObjectPath path) {
			return path.ToString();
		}

		void Write(Stream stream, SaveHeader header) {
			try {
				Model.SerializeWithLengthPrefix(stream, header, typeof(SaveHeader), PrefixStyle.Base128, SaveHeader.HEADER_TAG);
				foreach (Transform child in SaveRoot.Instance.Tform) {
					WriteObject(stream, child);
				}
			}
			finally {
				stream.Close();
			}
		}

		void WriteObject(Stream stream, Transform tf) {
			var rec = new SavedObject();
			rec.path = new GameObjectPath(tf.gameObject).ToString();
			var prefab = tf.GetComponent<SavePrefab>();
			rec.prefab_key = prefab != null ? prefab.prefab_key : null;
			rec.local_position = tf.localPosition;
			rec.local_rotation = tf.localRotation;
			rec.local_scale = tf.localScale;
			rec.active = tf.gameObject.activeSelf;
			foreach (var component in tf.GetComponents<SaveableMonoBehaviour>()) {
				var body = new MemoryStream();
				Model.Serialize(body, component);
				rec.components.Add(new SavedComponent { type = component.GetType().FullName, key = component.component_key, body = body.ToArray() });
			}
			Model.SerializeWithLengthPrefix(stream, rec, typeof(SavedObject), PrefixStyle.Base128, 0);
			foreach (Transform child in tf) {
				WriteObject(stream, child);
			}
		}

		// Reads and checks the header, then loads its scene; the objects are made once it is loaded.
		public void StartLoad(Stream stream) {
			Load(stream, null);
		}

		// The records are read whole, before the scene changes: their paths are only text until then.
		void Load(Stream stream, string scene) {
			SaveHeader header;
			var records = new List<byte[]>();
			try {
				header = ReadHeader(stream);
				int length;
				while (Serializer.TryReadLengthPrefix(stream, PrefixStyle.Base128, out length)) {
					var rec = new byte[length];
					stream.ReadExactly(rec);
					records.Add(rec);
				}
			}
			catch (EndOfStreamException) {
				throw new SerialException("Save file is cut short");
			}
			finally {
				stream.Close();
			}
			last_load = header;
			village_name = header.village_name;
			was_credits_load = false;
			pending_seed = null;
			scene = scene ?? header.level_scene_name;
			pending_objects = scene.StartsWith(LEVEL_PREFIX) ? records : null;
			SceneManager.LoadScene(scene);
		}

		List<byte[]> pending_objects;

		// Every object first (a path is looked up when its record is read), then the data merged into the
		// components, which runs their LoadFixup hooks; all before the objects' Start.
		void RestoreObjects(List<byte[]> records) {
			var objects = new List<SavedObject>();
			var live = new List<GameObject>();
			try {
				foreach (var bytes in records) {
					var rec = (SavedObject)Model.Deserialize(new MemoryStream(bytes), null, typeof(SavedObject));
					objects.Add(rec);
					live.Add(MakeObject(rec));
				}
			}
			catch (ProtoException exc) {
				throw new SerialException("Save file is damaged: " + exc.Message);
			}
			for (int i = 0; i < objects.Count; i++) {
				if (live[i] == null) {
					continue;
				}
				foreach (var saved in objects[i].components) {
					var component = FindComponent(live[i], saved);
					if (component == null) {
						Debug.LogError("No " + saved.type + " on " + live[i].name + " to load into");
						continue;
					}
					Model.Deserialize(new MemoryStream(saved.body), (object)component, component.GetType());
				}
			}
		}

		// The object the record names: the one the scene (or its parent's prefab) already made, or a new one.
		GameObject MakeObject(SavedObject rec) {
			int slash = rec.path.LastIndexOf('/');
			var parent = GameObjectPath.Parse(rec.path.Substring(0, slash));
			if (parent == null || parent.Get() == null) {
				return null;
			}
			string name = rec.path.Substring(slash + 1);
			var found = parent.Get().transform.Find(name);
			GameObject obj;
			if (found != null) {
				obj = found.gameObject;
			}
			else if (string.IsNullOrEmpty(rec.prefab_key) && rec.components.Count == 0) {
				return null;	// made by its owner at run time (a pool's grass), as it will be again
			}
			else {
				if (!string.IsNullOrEmpty(rec.prefab_key)) {
					obj = (GameObject)Instantiate(PrefabRegistry.Instance.Get<GameObject>(rec.prefab_key), parent.Get().transform);
				}
				else {
					obj = new GameObject();
					obj.transform.SetParent(parent.Get().transform, false);
				}
				obj.name = name;
			}
			var tf = obj.transform;
			tf.localPosition = rec.local_position;
			tf.localRotation = rec.local_rotation;
			tf.localScale = rec.local_scale;
			obj.SetActive(rec.active);
			return obj;
		}

		static Component FindComponent(GameObject obj, SavedComponent saved) {
			foreach (var component in obj.GetComponents<SaveableMonoBehaviour>()) {
				if (component.GetType().FullName == saved.type && component.component_key == saved.key) {
					return (Component)component;
				}
			}
			var type = typeof(SaveManager).Assembly.GetType(saved.type);
			return type != null ? obj.AddComponent(type) : null;
		}

		// Back from a door's scene: the autosave made on the way out.
		// The village comes back in its level scene (the door's save names the door's scene), and as the only
		// way back is through the won gauntlet, InGame starts the credits.
		public void LoadToPreviousSceneDoor(ModalPopupStack popups) {
			string save_name = FindMostRecentSave();
			try {
				if (save_name == null) {
					throw new SerialException("No saved game");
				}
				Load(OpenForLoad(save_name), LEVEL_SCENE);
				was_credits_load = true;
			}
			catch (Exception exc) when (exc is IOException || exc is SerialException) {
				Debug.LogError("Couldn't go back to the village: " + exc.Message);
				if (popups != null) {
					popups.FlashError(exc.Message);
				}
			}
		}
	}
}
