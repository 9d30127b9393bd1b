/*
 * Snapshots a class's public static fields into a Hashtable keyed by field name, and writes them
 * back. save stores each value as it is; load sets only the fields whose names are in the table.
 * To do that it rebuilds typed values with convert, which expects arrays and lists as ArrayList
 * and dictionaries as Hashtable and recurses into their elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Serialization {
	//the public static fields of a class to a Hashtable and back (bools, ints, floats, strings, arrays, lists and
	//string-keyed dictionaries of those), as MiniJSON reads and writes them
	public static class StaticFields {
		public static Hashtable save(Type type) {
			Hashtable table = new Hashtable();
			foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static)) {
				// Constants and readonly fields cannot be set back by load, so save leaves them
				// out as well.
				if (f.IsLiteral || f.IsInitOnly) continue;
				table[f.Name] = f.GetValue(null);
			}
			return table;
		}

		public static void load(Type type, Hashtable table) {
			foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static)) {
				// A field missing from the table keeps its current value rather than being reset.
				if (f.IsLiteral || f.IsInitOnly || !table.ContainsKey(f.Name)) continue;
				f.SetValue(null, convert(table[f.Name], f.FieldType));
			}
		}

		static object convert(object value, Type type) {
			if (value == null) return null;
			if (type.IsArray) {
				ArrayList list = (ArrayList)value;
				Array array = Array.CreateInstance(type.GetElementType(), list.Count);
				// Each element is converted to the array's element type, so nested arrays and
				// lists are rebuilt recursively.
				for (int i = 0; i < list.Count; i++) array.SetValue(convert(list[i], type.GetElementType()), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (ArrayList)value) list.Add(convert(item, type.GetGenericArguments()[0]));
				return list;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
				IDictionary dict = (IDictionary)Activator.CreateInstance(type);
				// Keys are used as stored, without conversion; only values are converted to the
				// dictionary's value type.
				foreach (DictionaryEntry entry in (Hashtable)value) dict[entry.Key] = convert(entry.Value, type.GetGenericArguments()[1]);
				return dict;
			}
			// Scalars go through Convert.ChangeType; a double 2.5 loaded into an int field becomes
			// 2, since Convert rounds half to even.
			return Convert.ChangeType(value, type);
		}
	}
}
