/*
 * Each time it is enabled, the pause popup runs its base setup and then
 * SetHierarchyOrderToTabOrder on vertcontainer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using UIWidgets;

namespace LANDAREL {
    [AddComponentMenu("LandaRel/UI/Pause Menu")]
    public class PauseMenu : ModalPopup {
        protected override void OnEnable() {
            base.OnEnable();
            SetHierarchyOrderToTabOrder(this.transform.Find("vertcontainer"));
        }
    }
}
