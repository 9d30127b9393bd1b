/*
 * Shows one pooled grass object per soil column, one cell above the surface, once that surface has
 * stayed at the same height for grow_time_fixed_frames fixed updates. Start sizes the pool and the
 * per-column GrowthState array to the grid width. Every FixedUpdate refreshes all columns, and
 * each GrowthState tracks its column's surface height and how long that height has stayed
 * unchanged.
 */
using UnityEngine;

namespace LANDAREL
{
    public class GrassSim : MonoBehaviour
    {
        public GameObject grass_proto;
        public Sprite[] sprites;

        /// <summary>
        /// Init starts a column at full age with no height, so grass appears on the first valid
        /// surface. A height change resets the age to 0, hiding grass for 6000 frames; for example,
        /// a surface moving from y 10 to 11. Losing the ground sets the age to -1. The next valid
        /// height is then treated as a first sighting, so the age counts up from 0.
        /// </summary>
        struct GrowthState
        {
            public int grid_y;
            public int frames_old;

            public void Init()
            {
                this.grid_y = -1;
                this.frames_old = grow_time_fixed_frames;
            }

            public void Update(int new_grid_y)
            {
                if(new_grid_y == -1)
                {
                    this.frames_old = -1;
                }
                else if(grid_y != new_grid_y && grid_y != -1)
                {
                    this.frames_old = 0;
                }
                else
                {
                    this.frames_old++;
                }
                grid_y = new_grid_y;
            }
        }
        GrowthState[] growth_states;

        const int grow_time_fixed_frames = 6000;
        SoilGrid grid;
        GameObjectPool grass_pool = new GameObjectPool();

        // Use this for initialization
        void Start()
        {
            grid = SoilGrid.Instance;
            grass_pool.Start(grass_proto, transform, grid.width); 
            growth_states = new GrowthState[grid.width];
            for(int xx = 0; xx < growth_states.Length; xx++)
            {
                growth_states[xx].Init();
            }
        }

        /// <summary>
        /// Derived only from the coordinate, so a column keeps the same sprite from frame to frame.
        /// </summary>
        int SpriteNoAt(GridCoord coord)
        {
            return (Util.ShittyHash(coord.x) + Util.ShittyHash(coord.y)) % sprites.Length;
        }

        void RefreshColumn(int xx)
        {
            var ground_coord = grid.SurfaceAt(xx);
            var grass_coord = ground_coord;
            grass_coord.y += 1;
            // Shifts the grass by half the grid's x scale from the cell's world position.
            Vector3 task_adjust = new Vector3(grid.transform.localScale.x / 2.0f, 0f);
            // A surface where RootCanGrow fails counts as no ground, which hides the grass and
            // sets its age to -1.
            bool has_ground = grid.RootCanGrow(ground_coord);
            if(!has_ground)
            {
                grass_coord.y = -1;
            }

            growth_states[xx].Update(grass_coord.y);
            var grass = grass_pool.objs[xx];
            grass.SetActive(grass_coord.y != -1 && growth_states[xx].frames_old >= grow_time_fixed_frames);
            if(grass.activeSelf)
            {
                grass.transform.position = grid.GridToWorld(grass_coord) + task_adjust;
                int sprite_no = SpriteNoAt(ground_coord);
                grass.GetComponent<SpriteRenderer>().sprite = sprites[sprite_no];
            }
        }

        void Refresh(int start_col, int end_col)
        {
            for(var xx = start_col; xx < end_col; xx++)
            {
                RefreshColumn(xx);
            }
        }

        void FixedUpdate()
        {
            Refresh(0, grid.width);
        }
    }
}
