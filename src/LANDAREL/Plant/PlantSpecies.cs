/*
 * Holds the tunable data for one plant species as a Unity asset. This covers display text, growth
 * and thickness settings, seed launch velocities, root appearance and the node definitions. The
 * nodes array is indexed by name into node_by_name whenever the asset is enabled or edited in the
 * inspector, so name lookups follow the array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL
{
    public class PlantSpecies : ScriptableObject
    {
        public string ui_name;
        public string trunk_node_name;
        public bool is_evergreen;
        public bool is_crop;

        [Tooltip("1 to always pick children in order of declaration, -1 for reverse order, 0 to randomly pick at germination")]
        public int force_traversal_order;

        public Material stem_material;

        [TextArea]
        public string detail_text;

        public PlantDefinitionNode[] nodes = new PlantDefinitionNode[0];
        public int start_light = 12;
        public int start_light_capacity = 7;
        public int safety_margin_turns = 3;
        public float seed_x_velocity = 10f;
        public float seed_y_velocity = 5f;
        public int max_stems_total = -1;
        public float break_degrees = 90f;

        [Range(0.05f, 1f)]
        public float start_thickness = 0.1f;

        [Range(0f, 1.5f)]
        public float thicken_step = 0.45f;

        [Range(0f, 0.3f)]
        public float twig_thickness = 0.05f;

        [Range(0f, 360f)]
        public float deform_degs_growth_limit = 360f;

        [Range(0f, 2f)]
        public float grow_space_required = 0.3f;

        public int max_simultaneous_buds = -1;
        public SoilGrid.GridCell root_cell_type = SoilGrid.GridCell.ROOT;
        public Color root_sprite_color = Color.white;

        /// <summary>
        /// Unity does not serialise a Dictionary, so CacheValues fills this again on OnEnable and
        /// OnValidate.
        /// </summary>
        public Dictionary<string, PlantDefinitionNode> node_by_name = new Dictionary<string, PlantDefinitionNode>();

        private void CacheValues()
        {
            // The dictionary is not cleared first, so keys are only added or replaced. If two
            // nodes share a name, the later array entry wins.
            for (int i = 0; i < nodes.Length; i++)
            {
                PlantDefinitionNode node = nodes[i];
                node_by_name[node.name] = node;
            }
        }

        private void OnEnable()
        {
            CacheValues();
        }

        public void OnValidate()
        {
            CacheValues();
        }
    }
}
