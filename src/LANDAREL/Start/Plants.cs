using UnityEngine;

namespace LANDAREL.Core {
	// The plant species a new game starts with, and the parts it grows: a shrub whose trunk carries stems and
	// leaves, each stem more leaves and a flower; a branch that breaks lands as logs. The plant itself (Plant, its
	// growth brain, its roots and its root sprite) and its seed.
	public static class Plants {
		public static PlantSpecies Shrub() {
			var species = ScriptableObject.CreateInstance<PlantSpecies>();
			species.name = "shrub";
			species.ui_name = "Shrub";
			species.trunk_node_name = "trunk";
			species.force_traversal_order = 1;
			species.start_light = 20;
			species.start_light_capacity = 20;
			species.is_crop = true;
			species.max_stems_total = 6;
			species.detail_text = "A small bush. Quick to grow, with leaves low down.";
			species.nodes = new PlantDefinitionNode[] {
				Node("trunk", Part("stem", "landarel_stem", PhysicsConstants.CollisionMask.STEM, 1f, 0.1f, new PlantGrowCost { light_cost = 4, light_upkeep = 1, light_capacity_increase = 2 }),
					Link("leaf", -35), Link("leaf", 35), Link("stem", 0)),
				Node("stem", Part("stem", "landarel_stem", PhysicsConstants.CollisionMask.STEM, 0.8f, 0.08f, new PlantGrowCost { light_cost = 6, light_per_ancestor = 1, light_upkeep = 1, light_capacity_increase = 2 }),
					Link("leaf", -40), Link("leaf", 40), Link("stem", 10), Link("flower", -10)),
				Node("leaf", Part("leaf", "landarel_leaf", PhysicsConstants.CollisionMask.FOLIAGE, 0.5f, 0.25f, new PlantGrowCost { light_cost = 3, light_upkeep = 1, light_capacity_increase = 3 })),
				Node("flower", Flower()),
				Node("log", Log()),
				Node("stump", Part("stump", "landarel_stem", PhysicsConstants.CollisionMask.STEM, 0.2f, 0.08f, new PlantGrowCost())),	// what a pruned part leaves (PlantPart.ReplaceWithStump)
			};
			foreach (var node in species.nodes) {
				if (node.prefab.GetComponent<SavePrefab>() == null) node.prefab.AddComponent<SavePrefab>().prefab_key = species.name + "_" + node.name + ".prefab";	// the registry's key, to remake a part on load
			}
			species.OnValidate();
			return species;
		}

		// A plant: the part tree grows under it; its root shows as a sprite; dying, it lets a seed go.
		public static GameObject Plant(PlantSpecies species) {
			var obj = new GameObject("plant");
			obj.AddComponent<SavePrefab>().prefab_key = species.name + "_plant.prefab";
			obj.AddComponent<MeshFilter>();
			obj.AddComponent<MeshRenderer>();
			var plant = obj.AddComponent<Plant>();
			plant.species = species;
			obj.AddComponent<AutoGrowController>().update_every_nth_frame = DaylightSim.UPDATE_PERIOD_FRAMES;
			Prefabs.Sprite("scaled_root", obj.transform, "root");
			obj.AddComponent<GridRoot>().update_every_nth_frame = DaylightSim.UPDATE_PERIOD_FRAMES;
			var box = obj.AddComponent<BoxCollider2D>();
			box.size = new Vector2(2, 3);
			box.offset = new Vector2(0, 1.5f);
			box.isTrigger = true;
			obj.AddComponent<WorldSelectable>();
			var seed = Prefabs.Sprite("seed", null, "seed");
			seed.AddComponent<SavePrefab>().prefab_key = species.name + "_seed.prefab";
			seed.AddComponent<Rigidbody2D>();
			var fall = seed.AddComponent<FallingBody>();
			fall.dims = new Vector2(0.3f, 0.3f);
			fall.self_mask = PhysicsConstants.CollisionMask.FALLING;
			fall.listen_mask = PhysicsConstants.CollisionMask.GROUND;
			seed.AddComponent<Seed>().plant_prefab = obj;
			plant.seed_prefab = seed;
			return obj;
		}

		// The work order to plant the seed picked (SeedPicker.current) in a dirt cell: one faerie, three seconds.
		public static GameObject PlantCommandPrefab(GameObject plant) {
			var obj = new GameObject("plant_command");
			var cmd = obj.AddComponent<PlantCommand>();
			cmd.prefab = plant;
			cmd.task_class = "PlantTask";
			cmd.duration_seconds = 3;
			cmd.command_icon = Prefabs.Blank("plant_icon");
			cmd.work_anim = Prefabs.Flipbook("faerie_plant", 2);
			obj.AddComponent<SavePrefab>().prefab_key = "plant_command.prefab";
			return obj;
		}

		static PlantDefinitionNode Node(string name, GameObject prefab, params PlantDefinitionLink[] children) {
			return new PlantDefinitionNode { name = name, prefab = prefab, children = children };
		}

		static PlantDefinitionLink Link(string child, float degrees) {
			return new PlantDefinitionLink { child_name = child, angle_degrees = degrees };
		}

		// A part: its box collider runs along the part's length (local +x), in the collision world.
		static GameObject Part(string name, string tag, PhysicsConstants.CollisionMask mask, float length, float half_width, PlantGrowCost cost) {
			var obj = Prefabs.Sprite(name, null, name);
			obj.tag = tag;
			var body = obj.AddComponent<Rigidbody2D>();
			body.mass = length;
			body.isKinematic = true;
			var part = obj.AddComponent<PlantPart>();
			part.cost = cost;
			part.mask = mask;
			part.collider_type = Line2D.Collider.ColliderType.BOX;
			part.collider_v1 = new Vector2(0, -half_width);
			part.collider_v2 = new Vector2(length, half_width);
			part.deforms_under_weight = true;
			part.mask_blocked_by = PhysicsConstants.CollisionMask.GROUND;
			return obj;
		}

		// A flower: it holds the nectar it makes (a food pile the faeries gather from) and shows it as it makes some.
		static GameObject Flower() {
			var obj = Part("flower", "landarel_flower", PhysicsConstants.CollisionMask.FOLIAGE, 0.3f, 0.15f, new PlantGrowCost { light_cost = 8, light_upkeep = 1, light_capacity_increase = 2 });
			var pile = obj.AddComponent<Stockpile>();
			pile.resource_type = Stockpile.Resource.FOOD;
			pile.pile_type = Stockpile.PileType.SOURCE;
			pile.capacity = 2;
			var flower = obj.AddComponent<Flower>();
			flower.cost = new PlantGrowCost { light_cost = 20 };
			flower.has_nectar = Prefabs.Sprite("nectar", obj.transform, "nectar").GetComponent<SpriteRenderer>();
			flower.has_nectar.enabled = false;
			return obj;
		}

		// The wood a broken branch leaves where it lands: a pile that falls, and rots away unless hauled.
		static GameObject Log() {
			var obj = Prefabs.Sprite("log", null, "log");
			obj.AddComponent<SavePrefab>().prefab_key = "log.prefab";
			var pile = obj.AddComponent<Stockpile>();
			pile.resource_type = Stockpile.Resource.WOOD;
			pile.pile_type = Stockpile.PileType.SOURCE;
			obj.AddComponent<Rigidbody2D>();
			var fall = obj.AddComponent<FallingBody>();
			fall.dims = new Vector2(0.5f, 0.3f);
			fall.self_mask = PhysicsConstants.CollisionMask.FALLING;
			fall.listen_mask = PhysicsConstants.CollisionMask.GROUND;
			obj.AddComponent<Lifespan>();
			return obj;
		}
	}
}
