/*
 * Builds random whimsical names from fixed word lists. A person name is a given name, a space,
 * then an adjective fused with a lowercase noun. A town name fuses an adjective with an ending. A
 * building name appends alphabet words that spell out an index. Person and town names use
 * Util.RandChoose; the building name is the only deterministic one.
 */
using UnityEngine;
using System.Text;

namespace LANDAREL {
public class FaerieNames {
	static string[] cute_nouns = {
		"rhyme", "rain", "spring", "spice", "dew", "shine", "seed",
		"leaf", "shine", "shade", "sun", "warm", "hair", "heart",
		"breeze", "bud", "bow", "song", "beam", "elf", "pink",
		"smile", "dance", "light", "earth", "cake", "snug", "cheer",
		"treat", "fern", "stitch", "hue", "baker", "hug", "bug",
		"care", "glad", "weaver", "meadow", "hem", "mittens", "glow",
		"cloak", "spell", "bough", "wing", "twine", "dabble", "pickle",
		"sprinkle", "glisten"
	};
	static string[] cute_adj = {
		"Sugar", "Glitter", "Flower", "Petal", "Pebble", "Chitter", "Warmth",
		"Water", "Giggle", "Astral", "Cosmic", "Ditty", "River", "Spirit",
		"Feather", "Star", "Light", "Journey", "Lavender", "Lyric", "Topaz",
		"Miracle", "Wonder", "Dolphin", "Mystery", "Marvel", "Fancy", "Valley",
		"Delight", "Happy", "Easy", "Gentle", "Lotus", "Orchid", "Dryad",
		"Orchard", "Maple", "Snuggle", "Tickle", "Gentle", "Flutter", "Welcome",
		"Charm", "Cherub", "Whisper", "Soft", "Fair", "Little", "Swift"
	};
	static string[] cute_given = {
		"Splendor", "Angel", "Autumn", "Blaze", "Blossom", "Cloud", "Burgundy",
		"Magnolia", "Dream", "Sky", "Moon", "Love", "Ocean", "Summer", "Amber",
		"Grace", "Aria", "Peace", "Clover", "Paisley", "Willow", "Zen", "Ziggy",
		"Trinity", "Opal", "Faith", "Heather", "Hope", "Iris", "Jade", "Andromeda",
		"Aurora", "Rose", "Sapphire", "Serenity", "Joy", "Dazy", "Lilly", "Cassiopia",
		"Crystal", "Daisy", "Marigold", "Poppy", "Fleur", "Lacy", "Utopia", "Glee",
		"Twinkle", "Melody", "Melodica", "Honey", "Lyra", "Libra", "Gemini", "Pegasus",
		"Lyre", "Euphonia", "Ocarina", "Aeolia", "Marimba", "Misty", "Scarlet", "Petal",
		"Glimmie", "Glittie", "Dabsie", "Flittie", "Flitsie"
	};
	static string[] alphabet = {
		"Aerie", "Blossom", "Caramel", "Daffodil", "Emerald", "Flamingo", "Giggle",
		"Heart", "Indigo", "Jingle", "Kitten", "Lace", "Moon", "Nutmeg",
		"Orchid", "Peach", "Quibble", "Raspberry", "Sunflower", "Tickle", "Utopia",
		"Velvet", "Warmth", "Xylo", "Yummy", "Zigzag"
	};
	/// <summary>
	/// Endings with a leading space form a second word, as in "Sugar Pines"; the rest fuse onto the
	/// adjective, as in "Sugarperch".
	/// </summary>
	static string[] town_end = {
		" Pines", "perch", "gully", " Valley", "forest", "glade", " Meadow",
		" Springs", " Orchard", "nestled", "haven", "borough", "dwell", " Lagoon",
		"moss", "grove", "green", "north", " Hills", "plain", "field", "brook",
		"wood", "marsh"
	};

	/// <summary>
	/// The adjective and noun are joined without a space, so "Aurora", "Sugar" and "rain" give
	/// "Aurora Sugarrain".
	/// </summary>
	public static string MakeName() {
		StringBuilder sb = new StringBuilder(30);
		sb.Append(Util.RandChoose(cute_given));
		sb.Append(' ');
		sb.Append(Util.RandChoose(cute_adj));
		sb.Append(Util.RandChoose(cute_nouns));
		return sb.ToString();
	}

	/// <summary>
	/// Writes nth in base 26, least significant digit first, with one alphabet word per digit and
	/// always at least one word. For example, nth 0 gives "type Aerie". For nth 27, the first index
	/// is 1; then div becomes 26, which is at most 27, so the index 27/26 % 26 = 1 is added again,
	/// giving "type Blossom Blossom". nth must be non-negative, because a negative value gives a
	/// negative index.
	/// </summary>
	public static string MakeBuildingName(string str_type, int nth) {
		StringBuilder sb = new StringBuilder(30);
		sb.Append(str_type);

		int div = 1;
		do {
			int index = (nth / div) % 26;
			sb.Append(' ');
			sb.Append(alphabet[index]);
			div *= 26;
		} while (nth >= div);

		return sb.ToString();
	}

	public static string MakeTownName() {
		StringBuilder sb = new StringBuilder(30);
		sb.Append(Util.RandChoose(cute_adj));
		sb.Append(Util.RandChoose(town_end));
		return sb.ToString();
	}
}
}
