/*
 * Moves a seed from launch to germination. While its falling body is disabled, Update counts down
 * respawn_delay_left, then Launch shows the sprite, enables falling and places the seed at a
 * random x just below the top of the soil grid. When ContactStart reports a hit, the seed snaps to
 * the contact edge and stops. It then either spawns a plant of its species and destroys itself, or
 * waits out a longer respawn delay. species is saved by asset name and restored through
 * PrefabRegistry.
 */
using ProtoBuf;
using UnityEngine;

namespace LANDAREL
{
    [AddComponentMenu("LandaRel/Plant/Seed")]
    [ProtoContract(SkipConstructor = true)]
    public class Seed : MonoBehaviour, SaveableMonoBehaviour, ContactListener
    {
        public GameObject plant_prefab;
        public PlantSpecies species;

        [ProtoMember(3)]
        public float respawn_delay_left;

        private Rigidbody2D body;
        private FallingBody fbody;

        public float space_required = 1f;

        [ProtoMember(2)]
        public float respawn_delay = 2f;

        public int component_key
        {
            get { return -1; }
        }

        [ProtoMember(1)]
        private string SpeciesByName
        {
            get { return species.name; }
            set { species = PrefabRegistry.Instance.Get<PlantSpecies>(value + ".asset"); }
        }

        private void Awake()
        {
            body = GetComponent<Rigidbody2D>();
            fbody = GetComponent<FallingBody>();
        }

        private bool IsLaunched
        {
            get { return fbody.enabled; }
        }

        private bool CanGerminate(Vector3 pos)
        {
            if (WeatherManager.Instance.Now.IsWinter)
                return false;

            Vector2 closest;
            Line2D.Collider closest_collider;
            // A true result from ClosestTo, queried with space_required, counts as blocked and
            // prevents germination.
            bool blocked = SoilGrid.Instance.col_world.ClosestTo(pos, 1, space_required, out closest, out closest_collider);
            return !blocked;
        }

        private Vector3 QuantisePos(Line2D.Collider other, Vector2 normal)
        {
            Vector2 mid = (other.v1 + other.v2) * 0.5f;
            // Moves the segment midpoint by half the segment's extent along the normal. Example:
            // the edge (0,0)-(2,0) with normal (0,1) gives an offset of (0,0), so the result is
            // the midpoint (1,0).
            Vector2 snapped = mid + new Vector2(0.5f * normal.x * (other.v2.x - other.v1.x), 0.5f * normal.y * (other.v2.y - other.v1.y));
            return snapped;
        }

        public void Launch()
        {
            GetComponent<SpriteRenderer>().enabled = true;
            fbody.enabled = true;
            float x = SoilGrid.Instance.bounds.xinterval.RandomPt();
            fbody.Teleport(new Vector2(x, SoilGrid.Instance.bounds.max.y - 0.2f));
        }

        private void HitGround()
        {
            GetComponent<SpriteRenderer>().enabled = false;
            fbody.enabled = false;
            body.velocity = Vector2.zero;
        }

        private void Germinate(Vector2 pos)
        {
            GameObject plant = Instantiate(plant_prefab, pos, Quaternion.identity);
            SaveRoot.Instance.AddSaveable(plant, species.name, SaveRoot.Instance.transform);
            plant.BroadcastMessage("SetSpecies", species);
            plant.BroadcastMessage("SetGround", SoilGrid.Instance);
            Destroy(gameObject);
        }

        private void Update()
        {
            if (!IsLaunched)
            {
                if (respawn_delay_left > 0f)
                    respawn_delay_left -= Time.deltaTime;
                else
                    Launch();
            }
        }

        public void ContactStart(Contact contact)
        {
            Vector3 pos = QuantisePos(contact.other_col, contact.normal);
            HitGround();
            if (CanGerminate(pos))
            {
                Germinate(pos);
            }
            else
            {
                fbody.enabled = false;
                respawn_delay_left = respawn_delay;
                // Each failed landing makes the next wait 120 seconds longer. With respawn_delay
                // 2, the waits are 2, then 122, then 242.
                respawn_delay += 120f;
                // In winter a full season is added, because CanGerminate refuses every winter
                // landing.
                if (WeatherManager.Instance.Now.IsWinter)
                    respawn_delay_left += GameCalendar.day_length_secs * GameCalendar.days_per_season;
            }
        }
    }
}
