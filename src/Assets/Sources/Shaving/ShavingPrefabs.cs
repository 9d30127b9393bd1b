// What the Shaving prefabs and textures held, made in code: "Shaving/Shaving Scene.prefab" and
// "Shaving/Bomb Scene.prefab" with the objects Shaving, Heightfield and Cutscene look up by name, the
// 512x512 maps the game paints on, and the names in the art sheet (blank placeholders).
using System;
using UnityEngine;

namespace Shaving {
    public static class ShavingPrefabs {
        const int map_size = 512;

        [RuntimeInitializeOnLoadMethod]
        static void register() {
            Resources.Register("Shaving/Shaving Scene", () => buildScene(false));
            Resources.Register("Shaving/Bomb Scene", () => buildScene(true));

            // Red of the beard map: 1 is long hair (the razor stops on it), 0 is bare skin. The stubble shows where it is above 0.35.
            // The head's uvs put the face front at u = 0.5 and the chin around v = 0.25 (see buildHead).
            Resources.Register("Shaving/beardmap", () => map("beardmap", (u, v) => u > 0.29f && u < 0.71f && v > 0.12f && v < 0.45f ? 1 : 0));
            // The bomb's front is a plane: its beard is the wiring across the middle.
            Resources.Register("Shaving/bombbeard", () => map("bombbeard", (u, v) => u > 0.3f && u < 0.7f && v > 0.3f && v < 0.7f ? 1 : 0));
            Resources.Register("Shaving/stubble", () => map("stubble", (u, v) => 0.1f));
            foreach(string skin in new string[] { "teenObamaHair", "skinWithHair", "skinWithWhiteHair" }) {
                string name = skin;
                Resources.Register("Shaving/" + name, () => map(name, (u, v) => 1));
            }

            foreach(string sprite in new string[] { "button", "button-2", "scissors", "brush", "razor", "water", "razor cursor", "water cursor", "scissors cursor", "mouse cursor" }) {
                string name = sprite;
                Resources.Register("Shaving/art/" + name, () => Resources.Placeholder(typeof(Sprite), name));
            }
        }

        static Texture2D map(string name, Func<float, float, float> value) {
            Texture2D texture = new Texture2D(map_size, map_size, TextureFormat.ARGB32, false);
            texture.name = name;
            Color[] pixels = new Color[map_size * map_size];
            for(int y = 0; y < map_size; y++) {
                for(int x = 0; x < map_size; x++) {
                    float f = value((x + 0.5f) / map_size, (y + 0.5f) / map_size);
                    pixels[y * map_size + x] = new Color(f, f, f, 1);
                }
            }
            texture.SetPixels(pixels);
            return texture;
        }

        static GameObject child(GameObject parent, string name, Vector3 position) {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = position;
            return go;
        }

        static Material[] materials(int count) {
            Material[] m = new Material[count];
            for(int i = 0; i < count; i++) {
                m[i] = new Material((Shader)null);
            }
            return m;
        }

        static GameObject buildScene(bool bomb) {
            GameObject scene = new GameObject(bomb ? "Bomb Scene" : "Shaving Scene");

            // Looks down -z at the face from 700 units away
            GameObject camera_object = child(scene, "Obama Camera", new Vector3(0, 0, 700));
            camera_object.transform.localRotation = Quaternion.Euler(0, 180, 0);
            Camera camera = camera_object.AddComponent<Camera>();
            camera.orthographic = false;
            camera.fieldOfView = 40;

            child(scene, "Directional light", Vector3.zero);

            GameObject obama = child(scene, bomb ? "bomb" : "obama", Vector3.zero);

            GameObject head = child(obama, bomb ? "box" : "obama_head", Vector3.zero);
            Mesh head_mesh = bomb ? buildBombFront() : buildHead();
            head.AddComponent<MeshFilter>().mesh = head_mesh;
            head.AddComponent<MeshRenderer>().materials = materials(2);
            head.AddComponent<MeshCollider>().sharedMesh = head_mesh;

            if(bomb) {
                GameObject fused = child(obama, "bombFused", Vector3.zero);
                Material[] face = materials(1);
                face[0].SetTexture("_MainTex", Resources.Placeholder(typeof(Texture2D), "hiRezBombTexture") as Texture2D);
                fused.AddComponent<MeshRenderer>().materials = face;
            }
            else {
                child(obama, "afro", new Vector3(0, 150, 0)).AddComponent<MeshRenderer>().materials = materials(1);
            }

            foreach(string layer in new string[] { "cream", "beard" }) {
                GameObject go = child(obama, layer, Vector3.zero);
                go.AddComponent<MeshFilter>().mesh = new Mesh();
                go.AddComponent<MeshRenderer>().materials = materials(1);
            }

            child(scene, "Waterer", Vector3.zero).AddComponent<ParticleSystem>();
            child(scene, "Hair Clumper", Vector3.zero).AddComponent<ParticleSystem>();

            return scene;
        }

        // The head: an ellipsoid, 140 wide, 170 high, 150 deep, inside the 400x200x200 shell Heightfield casts from.
        // u goes round from the back (0) over the face (0.5, facing +z) to the back (1); v from the bottom (0) to the top (1).
        static Mesh buildHead() {
            const int rings = 24;
            const int segments = 48;
            Vector3[] vertices = new Vector3[(rings + 1) * (segments + 1)];
            Vector2[] uv = new Vector2[vertices.Length];
            for(int i = 0; i <= rings; i++) {
                float lat = -Mathf.PI / 2 + Mathf.PI * i / rings;
                for(int j = 0; j <= segments; j++) {
                    float lon = -Mathf.PI + 2 * Mathf.PI * j / segments;
                    vertices[i * (segments + 1) + j] = new Vector3(140 * Mathf.Cos(lat) * Mathf.Sin(lon), 170 * Mathf.Sin(lat), 150 * Mathf.Cos(lat) * Mathf.Cos(lon));
                    uv[i * (segments + 1) + j] = new Vector2((float)j / segments, (float)i / rings);
                }
            }
            int[] triangles = new int[rings * segments * 6];
            int k = 0;
            for(int i = 0; i < rings; i++) {
                for(int j = 0; j < segments; j++) {
                    int a = i * (segments + 1) + j;
                    int b = a + segments + 1;
                    // wound so that the faces point outward
                    triangles[k++] = a;
                    triangles[k++] = a + 1;
                    triangles[k++] = b;
                    triangles[k++] = a + 1;
                    triangles[k++] = b + 1;
                    triangles[k++] = b;
                }
            }
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            return mesh;
        }

        // The bomb's front: a plane facing +z, its uvs lined up with the bomb heightfield (u grows to -x).
        static Mesh buildBombFront() {
            Mesh mesh = new Mesh();
            mesh.vertices = new Vector3[] { new Vector3(123, -99.6f, 0), new Vector3(-123, -99.6f, 0), new Vector3(123, 80.4f, 0), new Vector3(-123, 80.4f, 0) };
            mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            mesh.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
            mesh.RecalculateNormals();
            return mesh;
        }
    }
}
