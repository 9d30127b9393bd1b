using LANDAREL;

using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Pathfinding;

// note that this treasure chest is not pathable. If it were, it would need a
// custom graph (not well documented), have the graph's nodes blocked when it is sealed,
// set to walkable when it is opened, and re-set to unwalkable after some time.
// Since we want loot to respawn, and to make life a bit easier, they are only touchable.

namespace LANDAREL
{
  [AddComponentMenu("LandaRel/Treasure Chest")]
  public class TreasureChest : MonoBehaviour, IPointerClickHandler, IDragHandler, IEndDragHandler, IScrollHandler
  {
    private ParticleSystem particles;

    // The obj is either a GameObject which has a Stockpile and was prefab'd from a stockpile drop GameObject,
    // or it's a knickknack SO
    public DropTable drop_table;
    private GridLocationRef loc;
    private bool uncovered = false;

    void Start()
    {
      particles = GetComponent<ParticleSystem>();
      SoilGrid sg = SoilGrid.Instance;
      // Watches the foreground cell at the chest. Its destruction uncovers the chest.
      loc = new GridLocationRef(sg, sg.WorldToGrid(transform.position), SoilGrid.CollisionTypeMask.FG);
      loc.OnLocationDestroy += Uncover;
    }

    public void Open()
    {
      var drop = drop_table.Choose();
      Vector2 drop_pos = GetComponent<FallingBody>().Center; // fall onto the top of the FG
      if (drop.obj is GameObject)
      {
        GameObject prefab = drop.obj as GameObject;

        Stockpile pile = prefab.GetComponent<Stockpile>();
        // Non-stockpile prefabs are cloned once, saved as a "drop" and kicked upward.
        if(pile == null)
        {
          var clone = Instantiate(drop.obj, drop_pos, Quaternion.identity) as GameObject;
          SaveRoot.Instance.AddSaveable(clone, "drop");
          var rb = clone.GetComponent<Rigidbody2D>();
          if (rb != null)
          {
            rb.AddForce(new Vector2(0,5), ForceMode2D.Impulse);
          }
        }
        else
        {
          int pellet_size = Worker.inventory_size_by_resource[(int)pile.resource_type];
          // Integer division drops the remainder, e.g. count 25 with pellet size 10 gives 2
          // pellets.
          int num_pellets = pile.count / pellet_size;

          Action<int, GameObject> init_func = delegate (int nth, GameObject obj) {
            var stock = obj.GetComponent<Stockpile>();
            // Each pellet is exactly full, leaving no space and no reservable room.
            stock.capacity = stock.count = stock.uncommitted_count = pellet_size;
          };
          SoilGrid.Instance.falling_bodies.Clonesplosion(drop_pos,
            prefab, "drop", num_pellets, init_func, // all the type-specific stuff
            Mathf.PI / 2, Mathf.PI / 2, // send the thing up in the air
            3.0f, 0.0f); // don't shoot them out real hard
        }
      }
      else if (drop.obj is ScriptableObject)
      {
        // ScriptableObject drops go straight into the human player's inventory. Other kinds only
        // show the message.
        InGame.Instance.human_player.AddInventory(drop.obj as ScriptableObject);
      }

      InGame.Instance.FlashInfo(drop.message);
      // Each chest opens once.
      GameObject.Destroy(this.gameObject);
    }

    void Uncover(GameObject destroyed)
    {
      particles.Play();

      var rb2d = GetComponent<Rigidbody2D>();
      // Lets the uncovered chest fall, starting with an upward velocity of 5, and enables its
      // collider.
      rb2d.gravityScale = 0.5f;

      GetComponent<FallingBody>().enabled = true;
      GetComponent<FallingBody>().velocity = new Vector2(0,5);
      GetComponent<BoxCollider2D>().enabled = true;
      uncovered = true;
    }

    public void OnPointerClick(PointerEventData event_data)
    {
      // Only plain left clicks count. A click that ends a drag is ignored.
      if (event_data.button != PointerEventData.InputButton.Left
        || event_data.dragging) return;
      // Opening needs the chest uncovered and visible to the human player.
      if (uncovered && InGame.Instance.human_player.IsVisible(gameObject))
      {
        Open();
      }
    }

    // UnityEditor stops our loc from being destroyed
    void FixedUpdate()
    {
      // Uncovers the chest if its location became invalid without the destroy callback firing.
      if(uncovered == false && loc.Valid == false)
      {
        Uncover(null);
      }
    }

    /// <summary>
    /// Drag and scroll over the chest are passed on, so they act as they would on the playfield.
    /// </summary>
    public void OnDrag(PointerEventData event_data)
    {
      UIPlayfieldInput.Instance.OnDrag(event_data);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
      UIPlayfieldInput.Instance.OnEndDrag(eventData);
    }

    public void OnScroll(PointerEventData eventData)
    {
      UIPlayfieldInput.Instance.OnScroll(eventData);
    }
  }
}
