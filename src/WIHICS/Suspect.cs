using System;

namespace WIHICS
{
	//a thief in the criminal database, or the case file the player fills in ("" = unknown)
	public class Suspect
	{
		public string name;
		public string sex;
		public string hair;
		public string eyes;
		public string hobby;
		public string author;

		public Suspect(string name, string sex, string hair, string eyes, string hobby, string author)
		{
			this.name = name;
			this.sex = sex;
			this.hair = hair;
			this.eyes = eyes;
			this.hobby = hobby;
			this.author = author;
		}

		//strict: every feature the same (no two thieves may look alike)
		//loose: every feature the other one knows is the same as ours
		public bool matches(Suspect other, bool strict)
		{
			if (strict)
			{
				return sex == other.sex && hair == other.hair && eyes == other.eyes &&
					hobby == other.hobby && author == other.author;
			}
			if (other.sex != string.Empty && other.sex != sex)
			{
				return false;
			}
			if (other.hair != string.Empty && other.hair != hair)
			{
				return false;
			}
			if (other.eyes != string.Empty && other.eyes != eyes)
			{
				return false;
			}
			if (other.hobby != string.Empty && other.hobby != hobby)
			{
				return false;
			}
			if (other.author != string.Empty && other.author != author)
			{
				return false;
			}
			return true;
		}
	}
}
