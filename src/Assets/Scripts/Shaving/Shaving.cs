/*
 * Runs one timed grooming round as a game state. The constructor finds or builds the 3D scene,
 * textures and two shared heightfields (cream and beard), and each tick turns mouse or pad input
 * into a cursor that tilts `obama` and applies the chosen tool. Scissors sweep the beard field
 * over fifteen ticks, the brush adds cream, and water removes cream and adds gloss. The razor
 * pushes cream aside, trims beard and fades stubble alpha, sometimes leaving red nicks.
 * setForeground drives the sequence: intro cutscene, play, outro cutscene once time runs out, then
 * Shaving(scene + 2).
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UI = UnityEngine.UI;
using States;

namespace Shaving {
    /// <summary>
    /// The scene number selects mode and textures. Scene 4 turns on bomb mode, scenes 2, 3, 8 and 9
    /// and scenes 6 and 7 pick other head textures, scenes above 1 hide the afro object, and scene
    /// 10 ends the chain by popping itself.
    /// </summary>
    public class Shaving : State {
        public EntityGroup eg;

        public Camera camera;
        public GameObject head;
        public GameObject obama;
        public Texture2D stubble_map;
        public Texture2D beard_map;
        public Texture2D stubble_overlay;
        public Texture2D specular_overlay;
        /// <summary>
        /// Static and rewritten by every constructor, so it reflects the most recently built
        /// Shaving state.
        /// </summary>
        public static bool bomb_mode = false;
        /// <summary>
        /// Sprites from the art sheet, looked up by name for buttons and cursors.
        /// </summary>
        public Dictionary<string, Sprite> art;

        /// <summary>
        /// Angles in degrees, with x as yaw and y as pitch. They are derived from the cursor each
        /// tick and clamped per mode before being applied to `obama`.
        /// </summary>
        public Vect2f orientation = new Vect2f(0, 0);
        public Vect2f cursor;
        public Vect2f prev_cursor;
        /// <summary>
        /// Last mouse position in framebuffer space. The mouse only takes over the cursor when its
        /// position differs from this, so a still mouse does not undo gamepad movement.
        /// </summary>
        public Vect2f prev_mouse_cursor;
        /// <summary>
        /// Chooses the drawn cursor when the cursor is off the head. It becomes true after any
        /// stick, d-pad or A input, and false after a mouse click or mouse move.
        /// </summary>
        public bool pad_last_used = false;
        /// <summary>
        /// True when a ray through the cursor hit a collider on the last tick. It selects the tool
        /// cursor sprite and halves pad cursor speed.
        /// </summary>
        public bool show_tool;

        /// <summary>
        /// Razor footprint on the stubble texture in texels, 40 wide by 16 tall. shave_height also
        /// sizes the 32 by 32 wet patch in wash, and shave_width sets the 20-cell margin on scissor
        /// redraws.
        /// </summary>
        public const int shave_width = 40;
        public const int shave_height = 16;
        /// <summary>
        /// (-1, -1) is the idle value. tick only starts a razor stroke while shave_pos holds it and
        /// resets it after each stroke.
        /// </summary>
        public Vect2f shave_pos = new Vect2f(-1, -1); // current position of cursor on texture

        /// <summary>
        /// Number of ticks a scissor cut lasts. It is also reused as a tilt clamp bound and as a
        /// divisor for hair particle counts.
        /// </summary>
        public const float scissor_steps = 15;
        /// <summary>
        /// Counts down from 15 during a cut. While it is above 0, tick spends the whole frame on
        /// the cut.
        /// </summary>
        public int scissor_timeout = 0;
        public Vect2i scissor_pos;

        /// <summary>
        /// Cream and beard heights over the same field grid. Every tool caps cream at max(1, beard
        /// + 0.5), so foam can sit above long hair.
        /// </summary>
        Heightfield cream;
        Heightfield beard;

        SpritePool sp;
        /// <summary>
        /// Tool ids. They also decide which button is highlighted and which cursor sprite is drawn.
        /// </summary>
        const int SCISSORS = 0;
        const int BRUSH = 1;
        const int RAZOR = 2;
        const int WATER = 3;
        int current_tool = SCISSORS;

        /// <summary>
        /// Full-size pixel copies for the stubble texture: stubble_pixels holds faded stubble
        /// alpha, damage_pixels holds red nicks, composited_pixels is their sum that gets uploaded,
        /// and gloss_pixels is the initial wet layer.
        /// </summary>
        public Color[] stubble_pixels;
        public Color[] damage_pixels;
        public Color[] composited_pixels;
        public Color[] gloss_pixels;

        SoundSet sounds;
        public Font font;
        AudioSource cream_sound;
        AudioSource razor_sound;
        AudioSource water_sound;
        /// <summary>
        /// Per-loop volumes in 0..0.5, moved by 0.05 per tick, so a loop fades fully in or out over
        /// ten ticks.
        /// </summary>
        float cream_vol = 0;
        float razor_vol = 0;
        float water_vol = 0;

        UI.Text time_text;
        UI.Text time_shadow;
        /// <summary>
        /// Seconds left, lowered by 1/60 each tick; bomb mode starts at 30.
        /// </summary>
        float time_left = 60;
        /// <summary>
        /// Ticks left before the outro cutscene. It is armed to 120 once time_left drops below -2.
        /// </summary>
        int quit_timeout = 0;

        public TextRenderer text;
        public int scene;
        public bool scene_shown = false;
        public bool second_scene_shown = false;

        public Texture2D blink_zero;
        public Texture2D blink_one;

        /// <summary>
        /// Set by each constructor to the newest state.
        /// </summary>
        public static Shaving instance;

        public Shaving() : this(0) { }

        /// <summary>
        /// Setup order matters. The camera and head must be found before textures go on their
        /// materials, `text` must exist before updateTimeLeft, stubble_overlay must be created
        /// before buildStubbleOverlay fills it, and both heightfields must exist before
        /// buildBeardHeightfield.
        /// </summary>
        public Shaving(int scene) {
            instance = this;
            this.scene = scene;

            bomb_mode = (scene == 4);

            // A mouse outside the 1280 by 720 area puts the cursor at the centre instead.
            if(InputHandler.mouse.x < 0 || InputHandler.mouse.x > 1280 || InputHandler.mouse.y < 0 || InputHandler.mouse.y > 720) {
                cursor = new Vect2f(640, 360);
            }

            eg = new EntityGroup(this);

            if(bomb_mode) {
                time_left = 30;
                // The prefab is instantiated only when no object named `Obama Camera` exists, so
                // an already loaded scene is reused. The Find calls below depend on these objects
                // being present.
                if(GameObject.Find("Obama Camera") == null) {
                    GameObject.Instantiate(Assets.load<GameObject>("Shaving/Bomb Scene.prefab")).gameObject.transform.SetParent(state_object.transform);
                }

                camera = GameObject.Find("Obama Camera").GetComponent<Camera>();
                head = GameObject.Find("box");
                obama = GameObject.Find("bomb");
            }
            else {
                if(GameObject.Find("Obama Camera") == null) {
                    GameObject.Instantiate(Assets.load<GameObject>("Shaving/Shaving Scene.prefab")).gameObject.transform.SetParent(state_object.transform);
                }

                camera = GameObject.Find("Obama Camera").GetComponent<Camera>();
                head = GameObject.Find("obama_head");
                obama = GameObject.Find("obama");
            }

            // Scenes above 1 hide the afro object if it is present.
            if(scene > 1) {
                GameObject afro = GameObject.Find("afro");
                if(afro != null)
                    afro.SetActive(false);
            }

            // The head texture uses the default for all scenes, which scenes 2, 3, 8 and 9 or 6
            // and 7 replace. buildStubbleOverlay later reads and overwrites its pixels.
            specular_overlay = Assets.load<Texture2D>(@"Shaving/teenObamaHair");
            if(scene == 2 || scene == 3 || scene == 8 || scene == 9) {
                specular_overlay = Assets.load<Texture2D>(@"Shaving/skinWithHair");
            }
            if(scene == 6 || scene == 7) {
                specular_overlay = Assets.load<Texture2D>(@"Shaving/skinWithWhiteHair");
            }
            head.GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", specular_overlay);

            sounds = new SoundSet("Shaving/sounds");

            art = Tools.loadSpriteSheet<Sprite>("Shaving/art.png");

            sp = new SpritePool(state_object, LayerMask.NameToLayer("HUD"));

            // draw numbers on screen
            font = Resources.Load<Font>("Common/Fonts/Bangers");

            // The HUD camera draws over the scene without clearing, and the scene camera is
            // pointed at the same render target below.
            Camera overlay = GameObject.Instantiate(Resources.Load<Camera>("Common/HUD Camera"));
            overlay.gameObject.transform.parent = state_object.transform;
            overlay.transparencySortMode = TransparencySortMode.Orthographic;
            overlay.clearFlags = CameraClearFlags.Nothing;
            text = new TextRenderer(state_object, overlay, "HUD");

            camera.targetTexture = overlay.targetTexture;

            updateTimeLeft();

            if(bomb_mode)
                beard_map = Assets.load<Texture2D>(@"Shaving/bombbeard.jpg");
            else
                beard_map = Assets.load<Texture2D>(@"Shaving/beardmap.jpg");
            stubble_map = Assets.load<Texture2D>(@"Shaving/stubble.jpg");

            // A blank overlay sized like the beard map. ARGB32 keeps an alpha channel so stubble
            // can fade.
            stubble_overlay = new Texture2D(beard_map.width, beard_map.height, TextureFormat.ARGB32, false);

            // The overlay goes on material slot 1 normally but on slot 0 in bomb mode, where it
            // replaces the texture set on slot 0 above.
            int face_index = 0;
            int beard_index = 1;
            if(bomb_mode) {
                beard_index = 0;
            }

            head.GetComponent<MeshRenderer>().materials[beard_index].SetTexture("_MainTex", stubble_overlay);

            buildStubbleOverlay();

            // Keeps the fused object's current texture and an alternate one, so tick can swap
            // between them every 30 ticks.
            if(bomb_mode) {
                blink_zero = (Texture2D)GameObject.Find("bombFused").GetComponent<MeshRenderer>().materials[face_index].GetTexture("_MainTex");
                blink_one = Assets.load<Texture2D>(@"Shaving/hiRezBombTexture2.png");
                GameObject.Find("bombFused").GetComponent<MeshRenderer>().materials[face_index].SetTexture("_MainTex", blink_one);
            }

            // Both fields get the same mesh owners and size, so a given field position means the
            // same spot in each.
            cream = new Heightfield(GameObject.Find("cream").GetComponent<MeshFilter>(), obama, head, 100, 100);
            beard = new Heightfield(GameObject.Find("beard").GetComponent<MeshFilter>(), obama, head, 100, 100);

            buildBeardHeightfield();
        }

        /// <summary>
        /// Leaving is allowed only once PermaState.found_watch is set.
        /// </summary>
        public override bool canLeave() {
            return PermaState.found_watch;
        }

        /// <summary>
        /// Rebuilds the timer text instead of editing it: old objects are destroyed, and a black
        /// copy offset 3 pixels on each axis from a white one forms a drop shadow. It is called
        /// whenever the floored seconds change, so going from 60.0 to 59.98 shows 59. Once
        /// time_left is below zero it shows the time's-up message and stops the three loops.
        /// </summary>
        public void updateTimeLeft() {
            if(time_shadow != null)
                GameObject.Destroy(time_shadow.gameObject);
            if(time_text != null)
                GameObject.Destroy(time_text.gameObject);
            if(time_left >= 0) {
                string time = Mathf.FloorToInt(time_left).ToString();
                time_shadow = text.createText(553, 300, time, 50, 1000, 0, TextAnchor.UpperLeft, FontStyle.Normal, font, false);
                time_text = text.createText(550, 303, time, 50, 1000, 0xffffff, TextAnchor.UpperLeft, FontStyle.Normal, font, false);
            }
            else {
                time_shadow = text.createText(403, 300, "Time's up!", 50, 1000, 0, TextAnchor.UpperLeft, FontStyle.Normal, font, false);
                time_text = text.createText(400, 303, "Time's up!", 50, 1000, 0xffffff, TextAnchor.UpperLeft, FontStyle.Normal, font, false);

                cream_sound.Stop();
                razor_sound.Stop();
                water_sound.Stop();
            }
        }

        /// <summary>
        /// Runs each time the state becomes top, which drives the scene chain. Scene 10 pops
        /// itself, and after the outro cutscene this state is replaced by Shaving(scene + 2). The
        /// first call pushes the intro cutscene. Only a later call, on returning from that
        /// cutscene, starts the music and the three silent looping sounds.
        /// </summary>
        public override void setForeground() {
            base.setForeground();
            if(scene == 10) {
                conductor.popState();
                return;
            }
            if(second_scene_shown) {
                conductor.replaceTopState(new Shaving(scene+2));
                return;
            }
            if(!scene_shown) {
                conductor.pushState(new Cutscene(scene, camera.gameObject, obama, GameObject.Find("Directional light")), foreground_name:"Cutscene");
                scene_shown = true;
                return;
            }
            MusicHandler.play(@"Shaving/KM II.mp3", 0.5f, true);
            cream_sound = sounds.play("cream", 0, 1, true);
            razor_sound = sounds.play("razor", 0, 1, true);
            water_sound = sounds.play("water", 0, 1, true);
        }

        /// <summary>
        /// Restores the system cursor, stops the loops and fades out the music. The three sounds
        /// are created together, so one null check covers all of them.
        /// </summary>
        public override void setBackground() {
            base.setBackground();
            Cursor.visible = true;
            if(cream_sound != null) {
                cream_sound.Stop();
                razor_sound.Stop();
                water_sound.Stop();
            }
            MusicHandler.stopAll(1);
        }

        /// <summary>
        /// Draws the four tool buttons in a column at x 580, 100 units apart: water at -150, razor
        /// at -50, brush at 50 and scissors at 150. switchTools accepts clicks in matching bands.
        /// The current tool gets the `button-2` background, and its icon is drawn at 0.5 scale
        /// instead of 0.4.
        /// </summary>
        public void drawButtons() {
            string scissors_button = "button";
            string brush_button = "button";
            string razor_button = "button";
            string water_button = "button";

            string scissors_tool = "scissors";
            string brush_tool = "brush";
            string razor_tool = "razor";
            string water_tool = "water";

            if(current_tool == SCISSORS) scissors_button = "button-2";
            if(current_tool == BRUSH) brush_button = "button-2";
            if(current_tool == RAZOR) razor_button = "button-2";
            if(current_tool == WATER) water_button = "button-2";

            const float not_selected = 0.4f;
            const float selected = 0.5f;

            // Draw gray/large first to avoid weirdness
            sp.draw(new Vect2f(580, -150), 0.6f, art[water_button], 0.5f, 0.5f);
            sp.draw(new Vect2f(580, -50), 0.6f, art[razor_button], 0.5f, 0.5f);
            sp.draw(new Vect2f(580, 50), 0.6f, art[brush_button], 0.5f, 0.5f);
            sp.draw(new Vect2f(580, 150), 0.6f, art[scissors_button], 0.5f, 0.5f);

            sp.draw(new Vect2f(580, 150), 0.5f, art[scissors_tool], current_tool == SCISSORS ? selected : not_selected, current_tool == SCISSORS ? selected : not_selected);
            sp.draw(new Vect2f(580, 50), 0.5f, art[brush_tool], current_tool == BRUSH ? selected : not_selected, current_tool == BRUSH ? selected : not_selected);
            sp.draw(new Vect2f(580, -50), 0.5f, art[razor_tool], current_tool == RAZOR ? selected : not_selected, current_tool == RAZOR ? selected : not_selected);
            sp.draw(new Vect2f(580, -150), 0.5f, art[water_tool], current_tool == WATER ? selected : not_selected, current_tool == WATER ? selected : not_selected);
        }

        /// <summary>
        /// Fills the beard field from the red channel of beard_map, taking the square root so
        /// midtones count as longer hair (0.25 becomes 0.5). Cells whose sample falls outside
        /// 0..511 get no hair.
        /// </summary>
        public void buildBeardHeightfield() {
            Color[] stubble = beard_map.GetPixels();

            for(int y = 0; y < beard.fieldsize.y; y++) {
                for(int x = 0; x < beard.fieldsize.x; x++) {
                    if(!bomb_mode) {
                        // Maps the field cell to the 100-step grid with integer division, so cell
                        // 256 becomes 50. It then asks the field for the texture coordinate there
                        // and scales it to 512 texels.
                        Vector2 texel = beard.fieldposToTexel(new Vector2(x * 100 / 512, y * 100 / 512));
                        Vect2i iTexel = new Vect2i(Mathf.FloorToInt(texel.x * 512), Mathf.FloorToInt(texel.y * 512));

                        if(iTexel.x < 0 || iTexel.y < 0 || iTexel.x > 511 || iTexel.y > 511) {
                            beard.field[x, y] = 0;
                        }
                        else {
                            beard.field[x, y] = Mathf.Pow(stubble[iTexel.y * beard_map.width + iTexel.x].r, 0.5f);
                        }
                    }
                    else {
                        // Bomb mode samples directly by row and stretches columns by 1.3 around
                        // column 256, so cell 356 reads texel 386 and cell 156 reads 126.
                        int texel_x = Mathf.FloorToInt((x - 256) * 1.3f + 256);
                        if(texel_x < 0 || texel_x > 511) {
                            beard.field[x, y] = 0;
                        }
                        else {
                            beard.field[x, y] = Mathf.Pow(stubble[y * beard_map.width + texel_x].r, 0.5f);
                        }
                    }
                }
            }

            beard.update(0, 0, 0, 0); // Draw it once
        }

        /// <summary>
        /// Initializes the pixel arrays and uploads the starting textures. Stubble colour comes
        /// from stubble_map, and its alpha is the beard map's red minus 0.35: red of 0.35 or less
        /// shows no stubble, and full red gives 0.65. Gloss keeps the head texture's colour at zero
        /// alpha until wash raises it. Indexing by one counter assumes stubble_map and
        /// specular_overlay have at least beard_map's pixel count.
        /// </summary>
        public void buildStubbleOverlay() {
            stubble_pixels = new Color[beard_map.width * beard_map.height];
            damage_pixels = new Color[beard_map.width * beard_map.height];
            composited_pixels = new Color[beard_map.width * beard_map.height];
            gloss_pixels = new Color[beard_map.width * beard_map.height];

            Color[] beard_pixels = beard_map.GetPixels();
            Color[] stubble_colors = stubble_map.GetPixels();
            Color[] spec_pixels = specular_overlay.GetPixels();

            for(int i = 0; i < beard_map.width * beard_map.height; i++) {
                stubble_pixels[i] = new Color(stubble_colors[i].r, stubble_colors[i].g, stubble_colors[i].b, Tools.clamp(beard_pixels[i].r-0.35f, 0, 1));
                gloss_pixels[i] = new Color(spec_pixels[i].r, spec_pixels[i].g, spec_pixels[i].b, 0);

                composited_pixels[i] = stubble_pixels[i];
            }

            stubble_overlay.SetPixels(stubble_pixels);
            stubble_overlay.Apply();

            specular_overlay.SetPixels(gloss_pixels);
            specular_overlay.Apply();
        }

        /// <summary>
        /// Rebuilds the HUD sprites every frame in this order: clear, buttons, one cursor sprite,
        /// then blit. Over the head, the tool's cursor replaces the system one. Off the head, a
        /// drawn arrow is used only when the pad was last used. The system cursor is not hidden
        /// while the conductor is paused.
        /// </summary>
        public override void draw() {
            base.draw();
            eg.draw();
            sp.clear();

            drawButtons();

            if(show_tool) {
                if(!conductor.paused)
                    Cursor.visible = false;
                Sprite cursor_img = art["razor cursor"];
                if(current_tool == WATER) {
                    cursor_img = art["water cursor"];
                }
                if(current_tool == SCISSORS) {
                    cursor_img = art["scissors cursor"];
                }
                if(current_tool == BRUSH) {
                    cursor_img = art["brush"];
                }
                // Sprites are positioned relative to the screen centre, the same space switchTools
                // uses.
                sp.draw(cursor - new Vect2f(640, 360), 0.3f, cursor_img, 0.5f, 0.5f);
            }
            else if(pad_last_used) {
                if(!conductor.paused)
                    Cursor.visible = false;
                sp.draw(cursor - new Vect2f(640, 360), 0.3f, art["mouse cursor"], 0.5f, 0.5f);
            }
            else {
                Cursor.visible = true;
            }

            sp.blit();
        }

        /// <summary>
        /// Each tick runs in this order: timers and quit countdown, input to cursor, tool buttons,
        /// head tilt, any active scissor cut, the time-up freeze, then one raycast followed by
        /// brush, water and razor with their sound fades. Early returns on a tool change, during a
        /// cut and after time is up skip everything that follows them.
        /// </summary>
        public override void tick() {
            base.tick();
            eg.tick();
            sounds.tick();

            // A Unity object tests false when it is missing or destroyed, so the loops are
            // recreated on demand.
            if(!cream_sound) {
                cream_sound = sounds.play("cream", 0, 1, true);
                razor_sound = sounds.play("razor", 0, 1, true);
                water_sound = sounds.play("water", 0, 1, true);
            }

            // Blink: every 30 ticks the fused texture alternates, showing blink_one on multiples
            // of 60 and blink_zero in between.
            if(bomb_mode && time % 30 == 0) {
                GameObject.Find("bombFused").GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", time % 60 == 0 ? blink_one : blink_zero);
            }

            int ftime = Mathf.FloorToInt(time_left); // for updating the timer only when it needs to change
            time_left -= 1f/60;
            if(ftime != Mathf.FloorToInt(time_left)) updateTimeLeft();

            // Fires only on the tick where time_left crosses -2 (the floor before is -2 and the
            // value after is below -2), about two seconds after time runs out. It arms a 120-tick
            // wait.
            if(ftime >= -2 && time_left < -2) quit_timeout = 120;

            // When the wait ends, the timer text is removed and the outro cutscene is pushed.
            // second_scene_shown makes setForeground swap in the next round on return.
            if(quit_timeout > 0)
                if(--quit_timeout == 0) {
                    if(time_shadow != null)
                        GameObject.Destroy(time_shadow.gameObject);
                    if(time_text != null)
                        GameObject.Destroy(time_text.gameObject);
                    conductor.pushState(new Cutscene(scene+1, camera.gameObject, obama, GameObject.Find("Directional light")), foreground_name:"Cutscene");
                    second_scene_shown = true;
                    return;
                }

            // The `_down` values are presses this tick and the others are held buttons. A press
            // switches tools or starts a cut, while holding drives the brush, water and razor.
            bool show_tool_down = InputHandler.mouse_down[0] || InputHandler.active_pad.a_down;
            bool show_tool_pressed = InputHandler.mouse_buttons[0] || InputHandler.active_pad.a;

            if(InputHandler.active_pad.a_down) pad_last_used = true;
            if(InputHandler.mouse_down[0]) pad_last_used = false;

            Vect2f dir = Vect2f.zero;
            // The stick takes priority over the d-pad, with 0.3 as its dead zone. Movement is 5
            // pixels per unit per tick, doubled while the cursor is off the head, with y negated.
            if(InputHandler.active_pad.left_stick.length() > 0.3f) {
                dir = InputHandler.active_pad.left_stick * (show_tool ? 1 : 2);
                pad_last_used = true;
            }
            else if(InputHandler.active_pad.eight_way != Vect2i.zero) {
                dir = new Vect2f(InputHandler.active_pad.eight_way) * (show_tool ? 1 : 2);
                pad_last_used = true;
            }

            cursor += new Vect2f(dir.x * 5, -dir.y * 5);

            // Keeps the cursor within 0..1250 on x and 30..720 on y.
            cursor.x = Tools.clamp(cursor.x, 0, 1250);
            cursor.y = Tools.clamp(cursor.y, 30, 720);

            Vect2f mousePos = GridRenderer.screenPosToFramebufferPos(InputHandler.mouse);
            // Mouse movement overrides pad movement for this tick and marks the mouse as last
            // used.
            if(mousePos != prev_mouse_cursor) {
                cursor = mousePos;
                cursor.x = Tools.clamp(cursor.x, 0, 1250);
                cursor.y = Tools.clamp(cursor.y, 30, 720);
                prev_mouse_cursor = mousePos;
                pad_last_used = false;
            }

            // A press on a different tool button consumes the tick, so it cannot also start a cut.
            if(show_tool_down)
                if(switchTools(cursor))
                    return;

            // Because of the clamping, this is false only when the cursor sits exactly at the
            // corner (0, 30).
            if(cursor.x > 0 || cursor.y > 30) {
                if(bomb_mode) {
                    // Bomb tilt: 150 pixels right of centre gives 15 degrees of yaw. Pitch is
                    // offset by -20 and held within -40..-10.
                    orientation = new Vect2f((cursor.x - 640) / 150 * scissor_steps, (cursor.y - 360) / 300 * scissor_steps - 20);

                    if(orientation.x < -15) {
                        orientation.x = -15;
                    }
                    if(orientation.x > scissor_steps) {
                        orientation.x = scissor_steps;
                    }
                    if(orientation.y > -10) {
                        orientation.y = -10;
                    }
                    if(orientation.y < -40) {
                        orientation.y = -40;
                    }
                }
                else {
                    // 150 pixels from centre gives 35 degrees of yaw, clamped to ±35. Pitch uses
                    // 35 degrees per 300 pixels and is held within -35..15, with scissor_steps as
                    // the upper bound. For example, cursor (790, 510) gives yaw 35 and pitch 17.5,
                    // which is clamped to 15.
                    orientation = new Vect2f((cursor.x - 640) / 150 * 35, (cursor.y - 360) / 300 * 35);
                    if(orientation.x < -35) {
                        orientation.x = -35;
                    }
                    if(orientation.x > 35) {
                        orientation.x = 35;
                    }
                    if(orientation.y > scissor_steps) {
                        orientation.y = scissor_steps;
                    }
                    if(orientation.y < -35) {
                        orientation.y = -35;
                    }
                }

                // Pitch goes on the X axis with a fixed offset added, yaw on Y, and there is no
                // roll.
                obama.transform.rotation = Quaternion.Euler(orientation.y + 21.4163f, orientation.x, 0);
            }

            // During a cut, progress runs 0, 1/15 ... 14/15 as the timeout counts 15 down to 1,
            // and the emitter stops when it reaches 0. Nothing else runs during these ticks.
            if(scissor_timeout > 0) {
                continueScissor(1 - (float)scissor_timeout / scissor_steps);
                if(--scissor_timeout == 0) {
                    endScissor();
                }
                return;
            }

            // After scissor animation so that Obama's hair freaks out a bit when his time is up
            if(time_left < 0) {
                // Once time is up the tools stop working, but prev_cursor is still tracked.
                show_tool = false;
                prev_cursor = cursor;
                return;
            }

            Ray ray = camera.ScreenPointToRay(new Vector3(cursor.x, cursor.y));
            RaycastHit hit;

            // show_tool becomes true for a hit on any collider, not only the head.
            show_tool = Physics.Raycast(ray, out hit);


            if(current_tool == SCISSORS && show_tool_down) {
                startScissor(cursor);
                return;
            }

            bool creamed = false;
            if(current_tool == BRUSH && show_tool_pressed) {
                // Brush and water act at a randomly jittered point near the cursor each tick,
                // which spreads the effect.
                creamed = addCream(cursor + new Vect2f(InputHandler.rand(360)) * InputHandler.rand(25));
            }

            if(cream_sound != null) {
                if(creamed) {
                    cream_vol = Mathf.Clamp(cream_vol + 0.05f, 0, 0.5f);
                }
                else {
                    cream_vol = Mathf.Clamp(cream_vol - 0.05f, 0, 0.5f);
                }
                cream_sound.volume = cream_vol * Conductor.sfx_volume;
            }

            bool washed = false;
            if(current_tool == WATER && show_tool_pressed) {
                washed = wash(cursor + new Vect2f(InputHandler.rand(360)) * InputHandler.rand(25));
            }

            if(water_sound != null) {
                if(washed) {
                    water_vol = Mathf.Clamp(water_vol + 0.05f, 0, 0.5f);
                }
                else {
                    water_vol = Mathf.Clamp(water_vol - 0.05f, 0, 0.5f);
                }
                water_sound.volume = water_vol * Conductor.sfx_volume;
            }

            bool razor = false;
            // The razor acts only from the idle shave_pos. doRazor sets it from the hit and the
            // next line resets it, so each tick is a fresh one-step stroke at the cursor.
            if(current_tool == RAZOR && show_tool_pressed && shave_pos == new Vect2f(-1, -1)) {
                razor = true;
                doRazor(cursor);
                shave_pos = new Vect2f(-1, -1);
            }

            if(razor_sound != null) {
                if(razor) {
                    razor_vol = Mathf.Clamp(razor_vol + 0.05f, 0, 0.5f);
                }
                else {
                    razor_vol = Mathf.Clamp(razor_vol - 0.05f, 0, 0.5f);
                }
                razor_sound.volume = razor_vol * Conductor.sfx_volume;
            }

            prev_cursor = cursor; // would prefer this in draw
        }

        /// <summary>
        /// Finds the texture coordinate under `where`, then shaves one step there. If the ray
        /// misses, shave_pos keeps its previous value.
        /// </summary>
        public void doRazor(Vect2f where) {
            startRazor(where);
            continueRazor(where);
        }

        public void startRazor(Vect2f where) {
            Ray ray = camera.ScreenPointToRay(new Vector2(where.x, where.y));
            RaycastHit hit;

            if(!Physics.Raycast(ray, out hit)) {
                return;
            }

            // Resume our position on this stroke
            shave_pos = new Vect2f(hit.textureCoord.x, hit.textureCoord.y);
        }

        /// <summary>
        /// Shaves one window centred on shave_pos, pushing the cream in it outward from the centre.
        /// Beard is trimmed only if the window's summed squared hair is under 256, so long hair
        /// must be cut first. Returns false and resets shave_pos when outside the face margins or
        /// when too much hair remains. Otherwise it fades stubble through shaveAt and returns true.
        /// </summary>
        public bool continueRazor(Vect2f where) {
            Vect2i texel = cream.texelToFieldpos(shave_pos);

            if(texel.x < 130 || texel.x > cream.fieldsize.x - 130 || texel.y < 25 || texel.y > cream.fieldsize.y - 25) { // Approximate boundary of the face
                shave_pos = new Vect2f(-1, -1);
                return false;
            }

            // More radius when we're going up the  cheeks
            float distFactor = Mathf.Abs(texel.y - 256f)/256f;
            float radFactor = 1+distFactor;
            if(bomb_mode) {
                radFactor = 2;
            }
            // The window is rad wide and 2 * rad tall. For a field 512 wide, rad is 17 at row 256
            // and 25 at row 128 (factor 1.5), while bomb mode always uses 34.
            int rad = Mathf.FloorToInt(cream.fieldsize.x / 30f * radFactor);
            int left = Tools.max(texel.x - rad / 2, 0);
            int bottom = Tools.max(texel.y - rad, 0);
            int right = Tools.min(texel.x + rad / 2, cream.fieldsize.x);
            int top = Tools.min(texel.y + rad, cream.fieldsize.y);

            // Bomb mode shifts the window: the bottom rises 45 cells and the top 15, so the window
            // is also 30 cells shorter.
            if(bomb_mode) {
                bottom = Tools.max(bottom + 45, 0);
                top = Tools.min(top + 15, cream.fieldsize.y);
            }

            int half_x = (right - left) / 2;
            int half_y = (top - bottom) / 2;

            float damage = 0;
            float total_hair = 0;
            for(int y = bottom; y < top; y++) {
                for(int x = left; x < right; x++) {
                    total_hair += beard.field[x, y] * beard.field[x, y];
                }
            }

            for(int y = bottom; y < top; y++) {
                for(int x = left; x < right; x++) {
                    if(x < 0 || x > 511 || y < 0 || y > 511) continue;

                    // actual_dist is the distance to the nearest window edge, capped at half the
                    // width or height. It peaks in the middle and is 0 at the border.
                    int dist = Tools.min(right - 1 - x, Tools.min(x - left, half_x));
                    int dist2 = Tools.min(top - 1 - y, Tools.min(y - bottom, half_y));

                    int actual_dist = Tools.min(dist, dist2);

                    // Now move the the foam to the edge
                    float foam = cream.field[x, y];
                    if(foam > 0.5f) {
                        // Foam above 0.5 is added to damage before it is reduced; the total
                        // decides whether shaveAt may leave a nick.
                        damage += foam - 0.5f;
                    }
                    // The reduction grows toward the middle: with half_y 17, a cell 8 from the
                    // edge loses 8 / 17 * 2 ≈ 0.94 of its foam.
                    foam -= (float)actual_dist / half_y * 2f;

                    if(total_hair < 256)
                        beard.field[x, y] = Tools.clamp(beard.field[x, y] - (float)actual_dist / half_y, 0, 1);

                    cream.field[x, y] = Tools.clamp(foam, 0, Mathf.Max(1, beard.field[x, y] + 0.5f));
                }
            }

            // Field cells are converted to the 0..99 update grid with y flipped, so left 256
            // becomes 50 and top 300 becomes 99 - 58 = 41.
            cream.update(left * 100 / 512, 99 - top * 100 / 512, right * 100 / 512, 99 - bottom * 100 / 512);
            beard.update(left * 100 / 512, 99 - top * 100 / 512, right * 100 / 512, 99 - bottom * 100 / 512);

            if(total_hair > 256) {
                shave_pos = new Vect2f(-1, -1); // Stop showing the tool once they're done shaving
                return false;
            }

            Vect2f iTexel = new Vect2f(shave_pos.x * beard_map.width, shave_pos.y * beard_map.height);
            // The flag passed is damage < 0.25, so a nick can only be drawn when little foam above
            // 0.5 covered the window.
            shaveAt(iTexel, damage < 0.25f); // Don't roughly shave

            float distance = Mathf.Min((where - prev_cursor).length(), 1); // At most, shave 1 width down. Meant to free up CPU when the cursor moves too quickly

            shave_pos.y -= distance / 512;

            return true;
        }

        /// <summary>
        /// Fades stubble alpha in a 40 by 16 texel box centred on location. Each call multiplies
        /// alpha by 0.5 in the middle and by more toward the edges (0.75 on the top row, 1.0 at the
        /// top-left corner), so repeated passes blend smoothly. It then rewrites composited_pixels
        /// for the box and uploads the whole texture.
        /// </summary>
        public void shaveAt(Vect2f location, bool damage = false) {
            if(bomb_mode) {
                // Bomb mode moves the box 32 texels up and keeps its centre at least 16 texels
                // from row 0.
                location.y = Mathf.Max(shave_height, location.y + 2 * shave_height);
            }

            int damage_at = -1;
            for(int y = 0; y < shave_height; y++) {
                for(int x = 0; x < shave_width; x++) {
                    int offset = Mathf.FloorToInt(y + location.y - shave_height/2) * beard_map.width + Mathf.FloorToInt(x + location.x - shave_width/2);
                    float coeff = .5f;
                    if(y < shave_height/4) {
                        coeff += (shave_height / 4 - y) / (float)shave_height;
                    }
                    if(x < shave_height/4) {
                        coeff += (shave_height / 4 - x) / (float)shave_height;
                    }
                    if(y >= 3*shave_height/4) {
                        coeff += (-3 * shave_height / 4 + y) / (float)shave_height;
                    }
                    if(x >= shave_width - shave_height/4) {
                        coeff += (shave_height / 4 -shave_width + x) / (float)shave_height;
                    }

                    stubble_pixels[offset].a *= coeff;

                    // Each fully shaved texel has a 1% chance to become the nick spot, and the
                    // last one chosen wins.
                    if(stubble_pixels[offset].a < 0.01f && InputHandler.rand(1f) < 0.01f) {
                        damage_at = offset;
                    }
                }
            }

            // At most one red texel is added per call. It is kept in damage_pixels, so later
            // passes do not fade it.
            if(damage && damage_at > -1) {
                damage_pixels[damage_at] = new Color(1, 0, 0, 1);
            }

            for(int y = 0; y < shave_height; y++) {
                for(int x = 0; x < shave_width; x++) {
                    int offset = Mathf.FloorToInt(y + location.y - shave_height/2) * beard_map.width + Mathf.FloorToInt(x + location.x - shave_width/2);

                    // The nick colour is added on top of the faded stubble for each texel in the
                    // box.
                    composited_pixels[offset] = stubble_pixels[offset] + damage_pixels[offset];
                }
            }

            stubble_overlay.SetPixels(composited_pixels);
            stubble_overlay.Apply();
        }

        /// <summary>
        /// Converts to centre-relative space and checks the button column at x 530..630. Each tool
        /// owns a 100-unit band of y centred on its button, and a y exactly on a band boundary
        /// selects nothing. Returns true, with a click sound, only when the tool actually changed,
        /// so clicking the current tool's button falls through to the rest of tick.
        /// </summary>
        public bool switchTools(Vect2f mouse) {
            mouse -= new Vect2f(640, 360);
            if(mouse.x < 530 || mouse.x > 630) {
                return false;
            }
            int old_tool = current_tool;
            if(mouse.y > -200 && mouse.y < -100) current_tool = WATER;
            if(mouse.y > -100 && mouse.y < 0) current_tool = RAZOR;
            if(mouse.y > 0 && mouse.y < 100) current_tool = BRUSH;
            if(mouse.y > 100 && mouse.y < 200) current_tool = SCISSORS;

            if(old_tool != current_tool) {
                sounds.play("click", 1, 1, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a cone of foam around the hit over a square of side 2 * rad: the gain is 1 at the
        /// centre and falls linearly to 0 at rad cells, capped at max(1, beard + 0.5). Returns
        /// false when nothing is hit or the hit is outside the face margins, which lets the cream
        /// loop fade.
        /// </summary>
        public bool addCream(Vect2f where) {
            Ray ray = camera.ScreenPointToRay(new Vector2(where.x, where.y));
            RaycastHit hit;

            if(!Physics.Raycast(ray, out hit)) {
                return false;
            }

            Vect2i texel = cream.texelToFieldpos(hit.textureCoord);

            // The brush's margins: x below 150 or within 75 of the end, and y below 40 or within
            // 100 of the end, are rejected.
            if(texel.x < 150 || texel.x > cream.fieldsize.x - 75 || texel.y < shave_width || texel.y > cream.fieldsize.y - 100) { // Approximate boundary of the face
                return false;
            }
            float distFactor = Mathf.Abs(texel.y - 256f)/256f;
            float radFactor = 1+distFactor;
            if(bomb_mode) {
                radFactor = 2;
            }
            int rad = Mathf.FloorToInt(cream.fieldsize.x / 30f * radFactor);
            int left = Tools.max(texel.x - rad, 0);
            int bottom = Tools.max(texel.y - rad, 0);
            int right = Tools.min(texel.x + rad, cream.fieldsize.x);
            int top = Tools.min(texel.y + rad, cream.fieldsize.y);

            for(int y = bottom; y < top; y++) {
                for(int x = left; x < right; x++) {
                    if(x < 0 || x > 511 || y < 0 || y > 511) continue;
                    float valHere = cream.field[x, y];
                    float dist = (rad - Mathf.Sqrt((x - texel.x) * (x - texel.x) + (y - texel.y) * (y - texel.y))) / rad;
                    if(dist > 0) {
                        valHere += dist;
                    }
                    cream.field[x, y] = Tools.clamp(valHere, 0, Mathf.Max(1, beard.field[x, y] + 0.5f));
                }
            }

            cream.update(left*100/512, 99 - top*100/512, right*100/512, 99 - bottom*100/512);
            return true;
        }

        /// <summary>
        /// The spray comes first: the emitter is placed 10 units out along the hit normal and emits
        /// one particle, even when the hit is outside the face margins. Inside them, it removes
        /// cream with the same cone as addCream. It also raises gloss alpha, up to 0.8, in a 32 by
        /// 32 patch of the head texture around the hit.
        /// </summary>
        public bool wash(Vect2f where) {
            Ray ray = camera.ScreenPointToRay(new Vector2(where.x, where.y));
            RaycastHit hit;

            if(!Physics.Raycast(ray, out hit)) {
                return false;
            }

            GameObject waterer = GameObject.Find("Waterer");
            waterer.transform.position = hit.point + hit.normal * 10;
            waterer.transform.rotation = Quaternion.LookRotation(hit.normal, new Vector3(0, 1, 0));

            waterer.GetComponent<ParticleSystem>().Emit(1);

            Vect2i texel = cream.texelToFieldpos(hit.textureCoord);
            if(texel.x < 170 || texel.x > cream.fieldsize.x - 120 || texel.y < 25 || texel.y > cream.fieldsize.y - 25) { // Approximate boundary of the face
                return false;
            }

            // More radius when we're going up the  cheeks
            float distFactor = Mathf.Abs(texel.y - 256f)/256f;
            float radFactor = 1+distFactor;
            if(bomb_mode) {
                radFactor = 2;
            }
            int rad = Mathf.FloorToInt(cream.fieldsize.x / 30f * radFactor);
            int left = Tools.max(texel.x - rad, 0);
            int bottom = Tools.max(texel.y - rad, 0);
            int right = Tools.min(texel.x + rad, cream.fieldsize.x);
            int top = Tools.min(texel.y + rad, cream.fieldsize.y);

            for(int y = bottom; y < top; y++) {
                for(int x = left; x < right; x++) {
                    if(x < 0 || x > 511 || y < 0 || y > 511) continue;
                    float valHere = cream.field[x, y];
                    float dist = (rad - Mathf.Sqrt((x - texel.x) * (x - texel.x) + (y - texel.y) * (y - texel.y))) / rad;
                    if(dist > 0) {
                        valHere -= dist;
                    }
                    cream.field[x, y] = Tools.clamp(valHere, 0, Mathf.Max(1, beard.field[x, y] + 0.5f));
                }
            }

            cream.update(left*100/512, 99 - top*100/512, right*100/512, 99 - bottom*100/512);

            // Gloss uses the hit's texture coordinate scaled to 512 texels, not the field grid.
            Vect2i timg = new Vect2i(Mathf.FloorToInt(hit.textureCoord.x * 512), Mathf.FloorToInt(hit.textureCoord.y * 512));

            Color[] specHere = specular_overlay.GetPixels(timg.x - shave_height, timg.y - shave_height, shave_height*2, shave_height*2);
            int j = 0;
            for(int y = 0; y < shave_height*2; y++) {
                for(int x = 0; x < shave_height*2; x++) {
                    // Circular falloff: 1 at the patch centre (16, 16) and 0 at 16 texels away or
                    // more. For example, (24, 16) adds 0.5.
                    float a = Mathf.Max(0, 1-new Vect2f(x/(float)shave_height - 1, y/(float)shave_height - 1).length());
                    specHere[j].a = Tools.clamp(specHere[j].a + a, 0, .8f);
                    j++;
                }
            }
            specular_overlay.SetPixels(timg.x - shave_height, timg.y - shave_height, shave_height*2, shave_height*2, specHere);
            specular_overlay.Apply();

            return true;
        }

        /// <summary>
        /// Plays the snip even on a miss. On a hit, it stores the field cell, starts the 15-tick
        /// countdown, and places the clipping emitter 1 unit off the surface, facing along the
        /// normal; endScissor stops that emitter.
        /// </summary>
        public void startScissor(Vect2f where) {
            sounds.play("scissors", 1, 1, false);
            Ray ray = camera.ScreenPointToRay(new Vector2(where.x, where.y));
            RaycastHit hit;

            if(!Physics.Raycast(ray, out hit)) {
                return;
            }

            scissor_pos = beard.texelToFieldpos(hit.textureCoord);
            scissor_timeout = (int)scissor_steps;

            GameObject clumper = GameObject.Find("Hair Clumper");
            clumper.transform.position = hit.point + hit.normal*1;
            clumper.transform.rotation = Quaternion.LookRotation(hit.normal, new Vector3(0, 1, 0));
        }

        public void endScissor() {
            GameObject.Find("Hair Clumper").GetComponent<ParticleSystem>().Stop();
        }

        /// <summary>
        /// Performs one step of a cut. `time` in 0..1 picks a band of rows that sweeps the square
        /// window from bottom to top over the 15 steps, each step handling ceil(height / 15) rows.
        /// Hair falls in a cone centred on scissor_pos, anything left below 0.6 is cut to 0, and
        /// cream there drops twice as fast. Does nothing near the sides of the field.
        /// </summary>
        public void continueScissor(float time) {
            Vect2i texel = scissor_pos;

            if(!bomb_mode) {
                if(texel.x < 170) {
                    return;
                }
                if(texel.x > beard.fieldsize.x - 120) {
                    return;
                }
            }
            else {
                if(texel.x < 120) {
                    return;
                }
                if(texel.x > beard.fieldsize.x - 120) {
                    return;
                }
            }

            // More radius when we're going up the  cheeks
            float distFactor = Mathf.Abs(texel.y - 256f)/256f;
            float otherDistFactor = Mathf.Abs(texel.y - 256f)/256f;
            // The radius grows faster with row offset than for the other tools, by 1 + 3 × offset:
            // row 128 gives 2.5, which is rad 42 for a field 512 wide.
            float radFactor = 1+distFactor*3;
            if(bomb_mode) {
                radFactor = 2;
            }
            int rad = Mathf.FloorToInt(beard.fieldsize.x / 30f * radFactor);
            int left = Tools.max(texel.x - rad, 0);
            int bottom = Tools.max(texel.y - rad, 0);
            int right = Tools.min(texel.x + rad, beard.fieldsize.x);
            int top = Tools.min(texel.y + rad, beard.fieldsize.y);
            float remain = top - bottom;

            // For example, with bottom 200, top 240 and time 0.4, target is 216 and 3 rows (ceil
            // of 40 / 15) are cut.
            int target = bottom + Mathf.FloorToInt(remain * time);

            int needed = Mathf.CeilToInt(remain / scissor_steps);

            float hairRemoved = 0;

            for(int y = target; y < target + needed; y++) {
                for(int x = left; x < right; x++) {
                    if(x < 0 || x > 511 || y < 0 || y > 511) continue;
                    float val = beard.field[x, y];
                    float creamVal = cream.field[x, y];
                    float dX = x - texel.x;
                    float dY = y - texel.y;
                    float dist = (rad - Mathf.Sqrt(dX * dX + dY * dY)) / rad;
                    float valHere = val;
                    float creamHere = creamVal;
                    if(dist > 0) {
                        valHere -= dist;
                    }
                    if(valHere < 0.6f) {
                        valHere = 0;
                    }
                    valHere = Tools.clamp(valHere, 0, 1);
                    // Only hair above max(0.5, new height) counts as removed for the particle
                    // count.
                    float target_cream = Mathf.Max(.5f, valHere);
                    if(val > target_cream) {
                        hairRemoved += val - target_cream;
                    }
                    beard.field[x, y] = valHere;

                    creamVal = cream.field[x, y];
                    creamHere = creamVal;
                    if(dist > 0) {
                        creamHere -= dist*2f;
                    }
                    creamHere = Tools.clamp(creamHere, 0, Mathf.Max(1, beard.field[x, y] + 0.5f));
                    cream.field[x, y] = creamHere;
                }
            }

            // More than 15 units of removed hair emit particles, scaled down by radFactor, so 60
            // units at factor 2 give 2.
            if(hairRemoved > scissor_steps) {
                GameObject.Find("Hair Clumper").GetComponent<ParticleSystem>().Emit(Mathf.FloorToInt(hairRemoved / scissor_steps / radFactor));
            }

            // The redraw region is widened by 20 cells on each side and clamped to 0..511 before
            // conversion to the update grid.
            left = Tools.clamp(left - shave_width / 2, 0, 511);
            bottom = Tools.clamp(bottom - shave_width / 2, 0, 511);
            right = Tools.clamp(right + shave_width / 2, 0, 511);
            top = Tools.clamp(top + shave_width / 2, 0, 511);
            beard.update(left * 100 / 512, 99 - top * 100 / 512, right * 100 / 512, 99 - bottom * 100 / 512);
            cream.update(left * 100 / 512, 99 - top * 100 / 512, right * 100 / 512, 99 - bottom * 100 / 512);
        }

        /// <summary>
        /// Also cleans up the entity group created in the constructor.
        /// </summary>
        public override void cleanup() {
            base.cleanup();
            eg.cleanup();
        }
    }
}
