/*
 * Makes a flower produce one unit of nectar into its own Stockpile, at most once per recharge
 * period, paid for from the owning plant's resources. Start caches the stockpile, the owning Plant
 * and that plant's AutoGrowController. FixedUpdate counts nectar_time up to nectar_recharge, then
 * checks light, profit and cost before adding nectar. Each failed attempt raises the controller's
 * cant_grow_food, which the controller reads when choosing its status.
 */
using UnityEngine;
using ProtoBuf;

namespace LANDAREL
{
    [AddComponentMenu("LandaRel/Flower")]
    [ProtoContract(SkipConstructor=true)]
    public class Flower : MonoBehaviour, SaveableMonoBehaviour
    {
        public PlantGrowCost cost;
        [ProtoMember(1)]
        public float nectar_time = 10;
        /// <summary>
        /// The default works out to 6.25 * 24 = 150 seconds of fixed updates. Only nectar_time is
        /// saved, so a loaded flower resumes its countdown.
        /// </summary>
        public float nectar_recharge = 6.25f*24;
        private Stockpile pile;
        private Plant model;
        public SpriteRenderer has_nectar = null;
        private AutoGrowController controller;

        public bool can_forage = true;

        public int component_key { get { return -1; } }

        void Start()
        {
            pile = GetComponent<Stockpile>();
            model = GetComponent<PlantPart>().owner;
            controller = model.GetComponent<AutoGrowController>();
        }

        void FixedUpdate()
        {
            if(model == null || !model || transform.parent == null)
            {
                return;
            }
            // Can't produce sugar if tank is full
            if(pile.Space == 0)
            {
                return;
            }
            if(nectar_time < nectar_recharge)
            {
                nectar_time += Time.fixedDeltaTime;
                has_nectar.enabled = false;
                return;
            }

            // The light store must be over 90% full: 95 of 100 units passes, while 90 of 100
            // fails. On success the countdown restarts from zero and the nectar sprite shows.
            if((((float)model.light_units / (float)model.light_capacity) > 0.9f)
                && controller.last_profit > 200
                && model.CanSpendResources(cost, transform.parent.gameObject))
            {
                pile.Add(1);
                model.SpendResources(cost, transform.parent.gameObject);
                nectar_time = 0f;
                has_nectar.enabled = true;
            }
            else
            {
                controller.cant_grow_food++;
                has_nectar.enabled = false;
            }
        }
    }
}
