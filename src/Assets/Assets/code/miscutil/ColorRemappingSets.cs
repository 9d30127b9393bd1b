/*
 * Holds an editor-created asset listing colour remapping sets, and deals one set from that list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LANDAREL {

[CreateAssetMenu(menuName = "LandaRel/Colour Remapping Sets")]
public class ColorRemappingSets : ScriptableObject {

    // -- meteor deck stealing stuff --
    
    public List<ColorRemappingSet> sets;

    public ColorRemappingSet Deal() {
        // Deals using the human player's seed and deck states, keyed by this asset's name.
        return RandUtil.Deal (sets,
			      InGame.Instance.human_player.rng_seed,
			      InGame.Instance.human_player.deck_states,
			      this.name);
    }
    
} // ColorRemappingSets
} // namespace LANDAREL
