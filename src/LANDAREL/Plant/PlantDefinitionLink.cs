/*
 * Describes how one child node attaches to a parent in a plant definition: which node, at what
 * angle, with what flips and scaling, and within which angle and ancestry limits.
 * GetAbsoluteAngleDegrees turns the parent's z rotation into a growth angle and bends it by the
 * node's blends, and GetLocalAngleDegrees gives that angle relative to the parent. Angles use a
 * frame where 0 means the parent's right axis points up, which is why 90 is subtracted from the
 * Unity z rotation.
 */
using UnityEngine;

namespace LANDAREL
{
    [System.Serializable]
    public class PlantDefinitionLink
    {
        [Tooltip("Name of the node to include as a child")]
        public string child_name;

        [Tooltip("Angle relative to parent. 0 degrees is the parent's direction. Counterclockwise.")]
        [Range(-180f, 180f)]
        public float angle_degrees;

        public bool x_flip;
        public bool y_flip;

        [Tooltip("Scale node to this fraction of parent size. Zero to use node's default scale.")]
        [Range(0f, 2f)]
        public float parent_scale_influence;

        [Tooltip("Prevent node from appearing if using parent_scale_influence would create a node below this scale.")]
        [Range(0f, 3f)]
        public float min_scale_required;

        [Tooltip("Suppress branches outside angle range")]
        [Range(-180f, 180f)]
        public float abs_angle_min = -180f;

        [Tooltip("Suppress branches outside angle range")]
        [Range(-180f, 180f)]
        public float abs_angle_max = 180f;

        [Tooltip("Only appear if parent has a number of descendents within this range. Setting an upper limit here restricts node to tips of plant")]
        public int min_parent_descendants = -1;

        [Tooltip("Only appear if parent has a number of descendents within this range. Setting an upper limit here restricts node to tips of plant")]
        public int max_parent_descendants = 99999;

        [Tooltip("Only appear if parent has a number of ancestors within this range. Setting a lower limit here restricts node to base of plant")]
        public int min_parent_ancestors = -1;

        [Tooltip("Only appear if parent has a number of ancestors within this range. Setting a lower limit here restricts node to base of plant")]
        public int max_parent_ancestors = 99999;

        public PlantDefinitionLink()
        {
            abs_angle_min = -180f;
            abs_angle_max = 180f;
            min_parent_descendants = -1;
            max_parent_descendants = 999999;
        }

        /// <summary>
        /// Turns the flip flag into a scale sign, 1 or -1.
        /// </summary>
        public int x_scale
        {
            get { return x_flip ? -1 : 1; }
        }

        public int y_scale
        {
            get { return y_flip ? -1 : 1; }
        }

        // Brings an angle into the range [-180, 180].
        private static float NormaliseAngle(float ang_degrees)
        {
            // Mathf.Repeat wraps the angle into [0, 360), and the next step folds the upper half
            // down. Example: 200 becomes -160, and -365 becomes 355 and then -5.
            ang_degrees = Mathf.Repeat(ang_degrees, 360f);
            if (ang_degrees > 180f)
                ang_degrees -= 360f;
            if (ang_degrees < -180f)
                ang_degrees += 360f;
            return ang_degrees;
        }

        public float GetAbsoluteAngleDegrees(Transform parent, PlantDefinitionNode node)
        {
            // Nodes that ignore angle keep the rotation set on their prefab, moved into the same
            // frame by subtracting 90.
            if (node.ignore_angle)
                return node.prefab.transform.eulerAngles.z - 90f;

            float parent_angle = NormaliseAngle(parent.eulerAngles.z - 90f);
            float angle = angle_degrees + parent_angle;
            // Each blend moves along the shortest arc. Example: a parent z of 90 gives
            // parent_angle 0, so angle_degrees 30 with a droop blend of 0.5 gives 105, and 105 is
            // returned if no other blend applies.
            angle = Mathf.LerpAngle(angle, 180f, node.angle_droop_blend);
            angle = Mathf.LerpAngle(angle, 0f, node.angle_upward_blend);
            // Levelling aims for the side the angle already leans toward, so 105 moves toward 90
            // and -20 moves toward -90.
            float level_angle = angle > 0f ? 90f : -90f;
            angle = Mathf.LerpAngle(angle, level_angle, node.angle_level_blend);
            return angle;
        }

        public float GetLocalAngleDegrees(Transform parent, PlantDefinitionNode node)
        {
            float parent_angle = NormaliseAngle(parent.eulerAngles.z - 90f);
            float absolute_angle = GetAbsoluteAngleDegrees(parent, node);
            // The result is not normalised again, so it can fall outside [-180, 180].
            return absolute_angle - parent_angle;
        }

        public bool InRange(float angle_deg)
        {
            // When max is greater than min the range is inclusive. Otherwise it wraps through
            // ±180: min 150 and max -150 accept 170 and -170 but reject 0.
            if (abs_angle_max > abs_angle_min)
                return angle_deg >= abs_angle_min && angle_deg <= abs_angle_max;
            return angle_deg >= abs_angle_min || angle_deg <= abs_angle_max;
        }

        public static void TestNormaliseAngle()
        {
            Util.GraphFunction(-365f, 725f, 1f, 180f, NormaliseAngle);
        }
    }
}
