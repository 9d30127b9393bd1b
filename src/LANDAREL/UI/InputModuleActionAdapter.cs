/*
 * Builds the UI's InControl action set when the component wakes and destroys it with the
 * component. Each frame it copies the set's last used input kind into a static that other code
 * reads to choose keyboard or pad button help. UIActions binds each command to a key and, for
 * cancel, the notification toggle and zoom, also a first-joystick button. It folds the four pan
 * actions into one two-axis Move and the zoom pair into one Zoom axis.
 */
using InControl;
using UnityEngine;

// On the EventSystem: the game's InControl actions (keys and pad), and which kind of input was used last,
// for the on-screen button help.
public class InputModuleActionAdapter : MonoBehaviour {
    /// <summary>
    /// Starts as keyboard, so help shows keys until some input is seen; being static, it is shared
    /// by every adapter and keeps its value across scenes.
    /// </summary>
    public static BindingSourceType button_help_type = BindingSourceType.KeyBindingSource;
    public meteorTools.UIActions actions;

    void Awake() {
        actions = new meteorTools.UIActions();
    }

    void OnDestroy() {
        // Releases the set made in Awake, which must have run first or actions is still null.
        actions.Destroy();
    }

    void Update() {
        var last = actions.LastInputType;
        // None is skipped so a frame with no input keeps the last known kind instead of resetting
        // it.
        if(last != BindingSourceType.None) {
            button_help_type = last;
        }
    }
}

namespace meteorTools {
    // The actions the UI reads: cancel, the notification toggle, camera pan and zoom.
    public class UIActions : PlayerActionSet {
        public PlayerAction Cancel, NotificationToggle, Left, Right, Down, Up, ZoomIn, ZoomOut;
        public PlayerTwoAxisAction Move;
        public PlayerOneAxisAction Zoom;

        public UIActions() {
            Cancel = CreatePlayerAction("Cancel");
            Cancel.AddDefaultBinding(KeyCode.Escape);
            Cancel.AddDefaultBinding(KeyCode.Joystick1Button1);
            NotificationToggle = CreatePlayerAction("Notification Toggle");
            NotificationToggle.AddDefaultBinding(KeyCode.Tab);
            NotificationToggle.AddDefaultBinding(KeyCode.Joystick1Button3);
            Left = CreatePlayerAction("Pan Left");
            Left.AddDefaultBinding(KeyCode.LeftArrow);
            Left.AddDefaultBinding(KeyCode.A);
            Right = CreatePlayerAction("Pan Right");
            Right.AddDefaultBinding(KeyCode.RightArrow);
            Right.AddDefaultBinding(KeyCode.D);
            Down = CreatePlayerAction("Pan Down");
            Down.AddDefaultBinding(KeyCode.DownArrow);
            Down.AddDefaultBinding(KeyCode.S);
            Up = CreatePlayerAction("Pan Up");
            Up.AddDefaultBinding(KeyCode.UpArrow);
            Up.AddDefaultBinding(KeyCode.W);
            ZoomIn = CreatePlayerAction("Zoom In");
            ZoomIn.AddDefaultBinding(KeyCode.Equals);
            ZoomIn.AddDefaultBinding(KeyCode.Joystick1Button5);
            ZoomOut = CreatePlayerAction("Zoom Out");
            ZoomOut.AddDefaultBinding(KeyCode.Minus);
            ZoomOut.AddDefaultBinding(KeyCode.Joystick1Button4);
            // Arguments are negative then positive per axis: Left and Right give x, Down and Up
            // give y; pan has only key bindings.
            Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
            // ZoomOut is the negative side and ZoomIn the positive, so Zoom reads above zero while
            // zooming in.
            Zoom = CreateOneAxisPlayerAction(ZoomOut, ZoomIn);
        }
    }
}
