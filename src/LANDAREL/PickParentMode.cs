/*
 * A UI mode for attaching the selected prefab to an existing plant part. Every frame, SelectUpdate
 * finds the nearest valid part within one world unit of the mouse, among objects tagged with the
 * prefab's parent_tag. UpdateHUD then moves the cost popup and ghost onto that part's mount point
 * or centre of gravity. OK or a playfield click repeats the search at the last cursor position,
 * starts the worksite command there and changes to on_ok_mode. The PlayerCommand is cached in
 * Awake and game_ui in OnEnable, both before HoverText is first read.
 */
using UnityEngine;

using DarkTonic.MasterAudio;

namespace LANDAREL {
    [AddComponentMenu("LandaRel/UI/Pick Parent Mode")]
    public class PickParentMode : UIMode {
        public GameObject worksite_prefab;
        public GameObject selected_prefab;
        InGame game_ui;
        public bool highlight_junction = true;
        public bool limit_to_orb_radius = true;
        public bool blocked_by_buildings = false;
        public bool check_can_fertilise = false;
        public bool blocked_by_work_orders = true;
        public int min_child_stems;
        public bool show_ghost = true;
        PlantPart current_parent;
        PlayerCommand command;
        public float default_zoom = -1;
        public string on_ok_mode = "default";
        public string override_hover_text;
        /// <summary>
        /// A non-empty override_hover_text wins; otherwise the command is asked for its text at
        /// current_parent.
        /// </summary>
        private string HoverText {
            get {
                if( override_hover_text != null && override_hover_text != string.Empty )
                    return override_hover_text;
                return command.GetHoverTextAt(game_ui.human_player, current_parent);
            }
        }
        Vector3 last_cursor_pos;
        /// <summary>
        /// Compared directly with squared distances. Since the value is 1, that is also a radius of
        /// one world unit.
        /// </summary>
        const float MAX_SELECT_DISTANCE = 1.0f;

        protected override void Awake() {
            base.Awake();
            command = worksite_prefab.GetComponent<PlayerCommand>();
        }

        public override string CanEnter()
        {
            return null;
        }

        protected override void OnEnable() {
            base.OnEnable();
            game_ui = InGame.Instance;
            popups.ok_cancel_window.SetActive(true);
            // Here current_parent is still null, from construction or OnDisable, so the window
            // shows only if the text for no parent is non-empty.
            popups.cost_window.SetActive(HoverText != string.Empty);

            if(show_ghost) {
                popups.placing_ghost.GetComponent<SpriteRenderer>().sprite = selected_prefab.GetComponent<SpriteRenderer>().sprite;
                popups.placing_ghost.transform.rotation = selected_prefab.transform.rotation;
            }
            popups.ShowVisOutlines(selected_prefab.GetComponent<SightOrb>());
            UIPlayfieldInput.Instance.Select();
            if(default_zoom>0) {
                Camera.main.GetComponent<DraggableCamera>().ZoomTo(default_zoom);
            }
            // Runs one selection pass at once so the HUD reflects the cursor before the first
            // Update.
            SelectUpdate();
        }

        protected override void OnDisable() {
            base.OnDisable();
            popups.ok_cancel_window.SetActive(false);
            popups.cost_window.SetActive(false);
            popups.placing_ghost.SetActive(false);
            popups.ShowVisOutlines(null);
            current_parent = null;
        }

        /// <summary>
        /// A part is rejected if any of these holds: the point passed in is hidden from the player;
        /// the part has fewer than min_child_stems stem children; it is detached; it already
        /// carries commands while blocked_by_work_orders is set; it cannot be fertilised when that
        /// is checked; or, with blocked_by_buildings set, it holds any building, palace, orb or
        /// crystal child.
        /// </summary>
        bool IsValid(PlantPart part, Vector3 mount_pt) {
            if( !game_ui.human_player.IsVisible(mount_pt) )
                return false;
            if(part.NumChildrenWithTag("landarel_stem") < min_child_stems) {
                return false;
            }
            if(part.IsDetached)
                return false;
            if(blocked_by_work_orders && part.CountCommands() > 0)
                return false;
            if(check_can_fertilise && !part.definition.can_fertilise)
                return false;

            if(blocked_by_buildings) {
                if( part.NumChildrenWithTag("landarel_building")>0
                        || part.NumChildrenWithTag("landarel_palace")>0
                        || part.NumChildrenWithTag("landarel_orb")>0
                        || part.NumChildrenWithTag("landarel_crystal")>0 ) {
                    return false;
                }
            }

            return true;
        }

        PlantPart FindClosestTaggedPlantPart(string tagname, Vector3 pt, GameObject excluded = null)
        {
            GameObject[] tagged = GameObject.FindGameObjectsWithTag(tagname);
            PlantPart closest_part = null;
            // The search radius seeds the best distance, so only parts strictly nearer than it can
            // win. Example: valid parts at distances 0.5 and 0.8 give 0.25 and 0.64, so the first
            // is kept. One at 1.2 gives 1.44 and is never taken, and a nearer part that fails
            // IsValid is skipped without lowering the bound.
            float closest_dist_sq = MAX_SELECT_DISTANCE;
            foreach (GameObject go in tagged)
            {
                // The !go test also skips tagged objects that Unity has already destroyed.
                if (!go || go == excluded)
                    continue;
                PlantPart part = go.GetComponent<PlantPart>();

                Vector3 mount_pt = GetWorldPosFor(part);
                Vector3 delta = mount_pt - pt;
                float dist_sq = delta.sqrMagnitude;
                if (dist_sq < closest_dist_sq && IsValid(part, mount_pt))
                {
                    closest_part = part;
                    closest_dist_sq = dist_sq;
                }
            }
            return closest_part;
        }

        public PlantPart GetClosestParent(GameObject selected_prefab, Vector3 pt)
        {
            PlantPart selected_part = selected_prefab.GetComponent<PlantPart>();
            PlantPart closest_part = FindClosestTaggedPlantPart(selected_part.parent_tag, pt);
            return closest_part;
        }

        void UpdateHUD(PlantPart parent) {
            if(parent != null)
            {
                popups.cost_label.text = HoverText;
                popups.cost_window.transform.position = GetWorldUIPosFor(parent);
                popups.cost_window.SetActive(popups.cost_label.text != string.Empty);
            }
            else
            {
                popups.cost_window.SetActive(false);
            }

            // Without a parent, or with the ghost disabled, the ghost is hidden.
            if(show_ghost && parent != null) {
                popups.placing_ghost.transform.position = GetWorldUIPosFor(parent);
                popups.placing_ghost.SetActive(true);
            } else {
                popups.placing_ghost.SetActive(false);
                Util.SetChildrenActive(popups.placing_ghost, true);
            }
        }

        public override void OnOK()
        {
            if(!this.enabled) {
                return;
            }
            // The target is searched again from the cursor position saved by the last SelectUpdate
            // rather than reusing current_parent. With no part in range, nothing happens.
            PlantPart closest_part = GetClosestParent(selected_prefab, last_cursor_pos);
            if(closest_part == null)
                return;

			// The command location follows the same choice as the highlight: mount point or centre
			// of gravity.
			LocationRef selection  = highlight_junction ? PlantLocationRef.AtMountPointOf(closest_part) : PlantLocationRef.AtCenterOfGravityOf(closest_part);
            game_ui.StartCommand(worksite_prefab, selection, selected_prefab); //selected_prefab is additional data
            GetComponent<UIStateMachine>().SetState(on_ok_mode);
        }

        public override void OnCancel()
        {
            MasterAudio.PlaySoundAndForget("ui_close");
            GetComponent<UIStateMachine>().ForceSetState("default");
        }

        public bool CanBuy (GameObject prefab) {
            return true;
        }

        Vector3 GetWorldPosFor(PlantPart part) {
            if( highlight_junction )
                return part.GetMountPoint();
            else
            // Let's highlight nearest segment instead
                return part.GetCenterOfGravity();
        }

        Vector3 GetWorldUIPosFor(PlantPart part) {
            var pos = GetWorldPosFor(part);
            // Only depth changes, which puts popups at popup_z over the part's x and y.
            pos.z = popups.popup_z;
            return pos;
        }

        void SelectUpdate() {
            //move sprite and echo mouse
            last_cursor_pos = UIEventManager.GetWorldMouse();
            if (UIPlayfieldInput.Instance.IsPointerOverPlayfield())
            {
                current_parent = GetClosestParent(selected_prefab, last_cursor_pos);
            }
            else
            {
                current_parent = null;
            }

            UpdateHUD(current_parent);
        }

        public override void OnPlayfieldClick() {
            OnOK();
        }
        void Update() {
            SelectUpdate();
        }
    }
}
