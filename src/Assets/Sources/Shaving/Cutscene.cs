/*
 * Runs one numbered story cutscene as a game state, with a full-screen picture, a sliding text
 * frame and lines typed out one character at a time. The constructor picks this scene's lines from
 * a JSON script. setForeground then sets up music, cameras, the background and the frame. tick
 * drives a state machine from shared fields: fade_timer gates everything, line and text_timer
 * control the frame slide and the text objects, and line_pos controls the typing. Odd scenes also
 * reparent and pose three 3D objects passed in by the caller, which setForeground reads, so they
 * must be non-null for those scenes.
 */
using UnityEngine;
using States;
using System.Collections;
using UnityEngine.UI;

namespace Shaving {
    public class Cutscene : State {
        GameObject camera;
        GameObject obama;
        GameObject light;
        Transform camera_old_parent;
        Transform obama_old_parent;
        Transform light_old_parent;
        int scene;
        int script_pos;
        int line_pos;
        string text_so_far = string.Empty;
        /// <summary>
        /// A negative value counts up to zero as a wait during which tick does nothing else. A
        /// positive value counts down after the last line, and reaching zero ends the state.
        /// setForeground shortens the start value to -30 for even scenes.
        /// </summary>
        int fade_timer = -180;
        /// <summary>
        /// -1 means the frame has never slid in; 0 to 29 animates the slide; 30 means the text
        /// objects exist for the current line.
        /// </summary>
        int text_timer = -1;
        Font font;
        GameObject background;
        GameObject frame;
        TextRenderer tr;
        Text text;
        Text shadow;
        ArrayList script;
        string line;
        /// <summary>
        /// Counts only after the opening wait, so the first line appears 121 ticks after it ends if
        /// nothing is pressed.
        /// </summary>
        int auto_advance_timer = 0;


        public Cutscene(int scene, GameObject camera, GameObject obama, GameObject light) {
            // Only odd scenes keep these objects, and setForeground touches them only for odd
            // scenes, so even scenes may pass anything.
            if(scene % 2 == 1) {
                this.camera = camera;
                this.obama = obama;
                this.light = light;
            }
            this.scene = scene;
            font = Assets.load<Font>("Common/fonts/manaspc.ttf");

            // The file decodes to a list of lists, and entry `scene` holds this cutscene's lines
            // as strings, so `scene` must be a valid index into it.
            ArrayList scripts = MiniJSON.jsonDecode(Assets.load<TextAsset>("Shaving/script.json").text) as ArrayList;
            script = scripts[scene] as ArrayList;
        }

        /// <summary>
        /// The state can be left only once the watch has been found; tick sets that flag at the end
        /// of scene 9.
        /// </summary>
        public override bool canLeave() {
            return PermaState.found_watch;
        }

        public override void tick() {
            base.tick();

            // In scene 5, every 30 ticks the bomb texture swaps: blink_one when time is a multiple
            // of 60, blink_zero otherwise, so each image stays for 30 ticks.
            if(time%30==0 && scene == 5) {
                GameObject.Find("bombFused").GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", time%60==0 ? Shaving.instance.blink_one : Shaving.instance.blink_zero);
            }

            if(fade_timer > 0) {
                if(--fade_timer == 0) {
                    if(shadow != null)
                        Conductor.text.deleteText(shadow);
                    if(text != null)
                        Conductor.text.deleteText(text);
                    // The text objects are removed before the state is popped, so no text is left
                    // on screen after it.
                    conductor.popState();
                    Conductor.fadeIn();
                }
                return;
            } else if(fade_timer < 0) {
                fade_timer++;
                return;
            }

            // advance text
            auto_advance_timer++;
            bool advance = InputHandler.active_pad.a_down || InputHandler.keys_down[(int)KeyCode.Space] || InputHandler.keys_down[(int)KeyCode.Return] || InputHandler.mouse_down[0];
            // A line loads on a press once the previous one is fully shown (line is null), or on
            // its own for the first line after 120 ticks. line starts null, so a press can also
            // load the first line early. Because the text_timer branch runs on the loading tick,
            // that same press never finishes the new line at once.
            if((line == null && advance) || (script_pos == 0 && auto_advance_timer > 120)) {
                // When the script runs out, the screen and music fade out, and fade_timer counts
                // down the 179 ticks before the pop.
                if(script_pos >= script.Count) {
                    Conductor.fadeOut();
                    fade_timer = 179;
                    MusicHandler.fadeAll(0,3);
                    // Ending scene 9 grants the watch, saves it, and adds an award item that
                    // slides from (400,-1000) to (400,-200) at scale 1.
                    if(scene == 9) {
                        AwardItem ai = new AwardItem(Conductor.sp, (int)AwardItem.Items.Watch);
                        PermaState.found_watch = true;
                        PermaState.save(true);
                        ai.scale = 1;
                        ai.offscreen = new Vect2f(400,-1000);
                        ai.onscreen = new Vect2f(400,-200);
                        Conductor.eg.addEntity(ai);
                    }
                    return;
                }
                line = script[script_pos++] as string;
                // The first line starts at 0, so the frame slides in over 30 ticks. Later lines
                // start at 29, so the next step reaches 30 and rebuilds the text without moving
                // the frame.
                if(text_timer == -1)
                    text_timer = 0;
                else
                    text_timer = 29;
                line_pos = 0;
                text_so_far = string.Empty;
            }

            if(line != null && text_timer < 30) {
                text_timer++;
                // Scene 5 slides the frame down from 485 to 250 at the top of the screen; other
                // scenes slide it up from -485 to -250.
                if(scene == 5)
                    frame.transform.localPosition = new Vector3(0, Tools.smoothstep(text_timer / 30f, 485f, 250f), 150);
                else
                    frame.transform.localPosition = new Vector3(0, Tools.smoothstep(text_timer / 30f, -485f, -250f), 150);
                if(text_timer == 30) {
                    if(shadow != null)
                        Conductor.text.deleteText(shadow);
                    if(text != null)
                        Conductor.text.deleteText(text);
                    // The text sits 75 units above the frame's centre. The shadow uses colour 0
                    // and is offset by 2 units on each axis from the white text. Both start empty
                    // and are filled by the typing branch.
                    float o = frame.transform.localPosition.y + 75;
                    shadow = tr.createText(-418, o, line, 30, 836, 0, TextAnchor.UpperLeft, FontStyle.Normal, font);
                    text = tr.createText(-420, o + 2, line, 30, 836, 0xFFFFFF, TextAnchor.UpperLeft, FontStyle.Normal, font);
                    shadow.text = string.Empty;
                    text.text = string.Empty;
                }
            } else if(line != null && line_pos < line.Length && advance) {
                // Finish line
                text_so_far = line;
                // A press during typing shows the whole line at once and clears line, so the next
                // press loads the following line.
                text.text = text_so_far;
                shadow.text = text_so_far;
                line = null;
            } else if(line != null && time % 2 == 0) {
                // Next char of line
                if(line_pos < line.Length) {
                    // One character is added every other tick, so a 40-character line takes 80
                    // ticks to type.
                    text_so_far += line[line_pos++];
                    text.text = text_so_far;
                    shadow.text = text_so_far;
                } else {
                    // With every character shown, line becomes null and tick waits for a press.
                    line = null;
                }
            }
        }

        public override void setForeground() {
            base.setForeground();

            // The scene object named "Cutscene" becomes the parent of the reparented models, the
            // background and the frame.
            Transform parent = GameObject.Find("Cutscene").transform;
            // Scene 4 and scene 6 have their own tracks; other even scenes use "before" and odd
            // scenes use "after".
            if(scene == 4)
                MusicHandler.play("Shaving/bomb.mp3");
            else if(scene == 6)
                MusicHandler.play("Shaving/scene sad.mp3");
            else if(scene % 2 == 0)
                MusicHandler.play("Shaving/scene before.mp3");
            else
                MusicHandler.play("Shaving/scene after.mp3");
            MusicHandler.fadeAll(1,3,false);


            if(scene % 2 == 1) {
                // The previous parents are stored before the three objects are moved under the
                // cutscene parent.
                camera_old_parent = camera.transform.parent;
                obama_old_parent = obama.transform.parent;
                light_old_parent = light.transform.parent;

                camera.transform.SetParent(parent);
                obama.transform.SetParent(parent);
                light.transform.SetParent(parent);
                // The 3D camera does not clear and has depth 1, so it draws over cameras with
                // lower depth, such as the HUD camera's picture behind it.
                camera.GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
                camera.GetComponent<Camera>().depth = 1;
            }

            Camera hud_camera = Object.Instantiate<Camera>(Assets.load<Camera>("Common/Game Ortho Camera.prefab"));
            hud_camera.transform.parent = state_object.transform;
            hud_camera.transform.localPosition = new Vector3(0,0,1);
            hud_camera.clearFlags = CameraClearFlags.SolidColor;
            int layer = LayerMask.NameToLayer("HUD");
            // The HUD camera renders only the HUD layer, which is the layer given to the
            // background and the frame below.
            hud_camera.cullingMask = 1<<layer;

            tr = new TextRenderer(state_object, hud_camera, "HUD");

            Vect2f size = new Vect2f(1,1);
            Color color = Color.white;

            string background_texture;
            // Even scenes show only a picture. Odd scenes also set fixed poses for obama and light
            // before choosing their picture. Any other scene number gets a plain white background.
            switch(scene) {
            case 0:
                background_texture = "Shaving/1965.jpg";
                break;
            case 1:
                obama.transform.localPosition = new Vector3(102.1f,348.3f,-617.872f);
                obama.transform.localRotation = Quaternion.Euler(46, 359, 4.347164f);
                obama.transform.localScale = new Vector3(1,1,1);
                light.transform.localRotation = Quaternion.Euler(320.3782f, 215.9027f, 125.3887f);
                background_texture = "Shaving/scene1.png";
                break;
            case 2:
                background_texture = "Shaving/2009.jpg";
                break;
            case 3:
                obama.transform.localPosition = new Vector3(20.8f, 312.1f, -541.14f);
                obama.transform.localRotation = Quaternion.Euler(46.42f, 0, 0);
                obama.transform.localScale = new Vector3(0.957f, 0.957f, 0.957f);
                light.transform.localRotation = Quaternion.Euler(295, 186, 281);
                background_texture = "Shaving/scene2.png";
                break;
            case 4:
                background_texture = "Shaving/2014.jpg";
                break;
            case 5:
                obama.transform.localPosition = new Vector3(-1.65f, -158, -305);
                obama.transform.localRotation = Quaternion.Euler(355.28f, 0, 0);
                obama.transform.localScale = new Vector3(1.48f, 1.48f, 1.48f);
                light.transform.localRotation = Quaternion.Euler(24.63f, 171.31f, 155.94f);
                background_texture = "Shaving/scene3.png";
                break;
            case 6:
                background_texture = "Shaving/2037.jpg";
                break;
            case 7:
                obama.transform.localPosition = new Vector3(47, 236, -515);
                obama.transform.localRotation = Quaternion.Euler(20, 0, 0);
                obama.transform.localScale = new Vector3(0.9268f, 0.9268f, 0.9268f);
                light.transform.localRotation = Quaternion.Euler(354.59f, 176.67f, 121.596f);
                background_texture = "Shaving/scene4.png";
                break;
            case 8:
                background_texture = "Shaving/1959.jpg";
                break;
            case 9:
                obama.transform.localPosition = new Vector3(83.7f, 346.9f, -499.6f);
                obama.transform.localRotation = Quaternion.Euler(48.25f, 0, 0);
                obama.transform.localScale = new Vector3(0.9268f, 0.9268f, 0.9268f);
                light.transform.localRotation = Quaternion.Euler(172.149f, -1.961975f, -80.69098f);
                background_texture = "Shaving/scene5.png";
                break;
            default:
                background_texture = "Common/white.png";
                break;
            }


            background = new GameObject();
            background.AddComponent<SpriteRenderer>().sprite = Assets.load<Sprite>(background_texture);
            background.layer = layer;
            background.transform.localScale = new Vector3(100,100,1);
            background.transform.localPosition = new Vector3(0,0,200);
            background.transform.SetParent(parent);

            frame = new GameObject();
            frame.AddComponent<SpriteRenderer>().sprite = Assets.load<Sprite>("Shaving/text-frame.png");
            frame.layer = layer;
            frame.transform.localScale = new Vector3(70,70,1);
            // The frame starts at y -485, the point where the slide in tick begins for all scenes
            // except 5.
            frame.transform.localPosition = new Vector3(0,-485,150);
            frame.transform.SetParent(parent);

            // Even scenes shorten the opening wait to 30 ticks. Odd scenes fade in now and keep
            // the 180-tick wait.
            if(scene % 2 == 0)
                fade_timer = -30;
            else
                Conductor.fadeIn();
        }
    }
}
