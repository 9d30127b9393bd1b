/*
 * A requirement asset that compares one state field against an integer, where fields missing from
 * the state count as 0. initFromString parses text such as "money >= 10".
 */
using UnityEngine;
using System;

namespace SPAXRIS
{
	public class EventRequirement : ScriptableObject
	{
		public string field;
		public string op;
		public int value;
		
		public bool test()
		{
			int field_value;
			if(SPAXRIS.instance.state.ContainsKey(field))
			{
				field_value = SPAXRIS.instance.state[field];
			}
			else
			{
				field_value = 0;
			}
			switch(op)
			{
			case "<=":
				return field_value <= value;
			case ">=":
				return field_value >= value;
			case "!=":
				return field_value != value;
			case "<":
				return field_value < value;
			case ">":
				return field_value > value;
			case "=":
				return field_value == value;
			default:
				throw new Exception("Bad operator: " + op);
			}
		}
	
		public void initFromString(string s)
		{
			int opi = 0;
			s = s.Trim();
			// Two-character operators are tried before "<", ">" and "=", so "a <= 3" is not split
			// at "<".
			if((opi = s.IndexOf(op = "<=")) >= 0)
			{
				
			}
			else if((opi = s.IndexOf(op = ">=")) >= 0)
			{}
			else if((opi = s.IndexOf(op = "!=")) >= 0)
			{}
			else if((opi = s.IndexOf(op = "<")) >= 0)
			{}
			else if((opi = s.IndexOf(op = ">")) >= 0)
			{}
			else if((opi = s.IndexOf(op = "=")) >= 0)
			{}
			else
			{
				// Text without an operator is read as a flag. For "!seen", the field is "seen" and
				// it is tested = 0. For "seen", IndexOf returns -1, so Substring(0) keeps the
				// whole name and it is tested != 0. This path does not register the field in the
				// state.
				opi = s.IndexOf("!");
				field = s.Substring(opi + 1);
				op = opi > -1 ? "=" : "!=";
				value = 0;
				return;
			}
			field = s.Substring(0, opi).Trim();
			value = Convert.ToInt32(s.Substring(opi + op.Length).Trim());
			if(!SPAXRIS.instance.state.ContainsKey(field))
			{
				SPAXRIS.instance.state[field] = 0;
			}
		}
		
		public static EventRequirement newFromString(string s)
		{
			EventRequirement result = CreateInstance<EventRequirement>();
			result.initFromString(s);
			return result;
		}
	}
}
