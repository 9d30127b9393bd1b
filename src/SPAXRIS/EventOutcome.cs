/*
 * An outcome asset that changes one state field by "+", "-" or "=" with an integer. initFromString
 * parses text such as "money + 5" and registers the field in the shared state at 0 if it is
 * absent.
 */
using UnityEngine;
using System;

namespace SPAXRIS
{
	public class EventOutcome : ScriptableObject
	{
		public string field;
		public string op;
		public int value;
		
		public void run()
		{
			SPAXRIS instance = SPAXRIS.instance;
			switch(op)
			{
			case "+":
				instance.state[field] += value;
				break;
			case "-":
				instance.state[field] -= value;
				break;
			case "=":
				instance.state[field] = value;
				break;
			default:
				throw new Exception("Bad operator: " + op);
			}
		}
	
		public void initFromString(string s)
		{
			int opi = 0;
			s = s.Trim();
			// "+" is tried first, and "-" counts only when no "=" appears, so "x = -3" parses as
			// "=" with the value -3.
			if((opi = s.IndexOf(op = "+")) >= 0)
			{
				
			}
			else if((opi = s.IndexOf(op = "-")) >= 0 && s.IndexOf("=") < 0)
			{}
			else if((opi = s.IndexOf(op = "=")) >= 0)
			{}
			else
			{
				throw new System.Exception("Can't find operator in: " + s);
			}
			field = s.Substring(0, opi).Trim();
			string str_value = s.Substring(opi + 1).Trim();
			// A value containing "t" becomes 1, and one containing "f" or nothing becomes 0, so
			// "flag = true" stores 1. Anything else must parse as an integer.
			if(str_value.Contains("t"))
			{
				value = 1;
			}
			else if(str_value.Contains("f"))
			{
				value = 0;
			}
			else if(str_value == string.Empty)
			{
				value = 0;
			}
			else
			{
				value = Convert.ToInt32(str_value);
			}
			if(!SPAXRIS.instance.state.ContainsKey(field))
			{
				SPAXRIS.instance.state[field] = 0;
			}
		}
		
		public static EventOutcome newFromString(string s)
		{
			EventOutcome result = CreateInstance<EventOutcome>();
			result.initFromString(s);
			return result;
		}
	}
}
