/*
 * Static helpers shared across the game: small integer and float arithmetic, color unpacking,
 * logging that splits long output, list shuffling and random picks, wrapping and measuring
 * fixed-width text, and dictionary wrappers over the Assets loaders. Two helpers keep per-name
 * state in static Hashtables that last for the whole run. keyRepeat stores a RepeatInfo per caller
 * name so that polling it each frame gives key auto-repeat. randOfExhausted stores a history list
 * per name to avoid recent repeats. Random choices go through InputHandler.rand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



class Tools
{
    public static float e = 2.7182817f;

    static public Vector3 addPixelCenterOffset(Vector3 to)
    {
        return new Vector3(to.x + pixel_center, to.y + pixel_center, to.z);
    }

    /// <summary>
    /// Added to x and y by addPixelCenterOffset. At 0 that call returns the vector unchanged.
    /// </summary>
    static public float pixel_center = 0.0f;

    static public int min(int a, int b) { return b < a ? b : a; }
    static public int max(int a, int b) { return b > a ? b : a; }
    static public int clamp(int n, int min, int max) { return n < min ? min : (n > max ? max : n); }
    static public float clamp(float n, float min, float max) { return n < min ? min : (n > max ? max : n); }
    static public int abs(int n) { return n > 0 ? n : -n; }
    /// <summary>
    /// Returns 0 for 0, so in SpritePool's winding test a zero scale never matches a signed one.
    /// </summary>
    static public float sign(float n) { return n > 0 ? 1 : (n < 0 ? -1 : 0); }
    static public int sign(int n) { return n > 0 ? 1 : (n < 0 ? -1 : 0); }
    static public Color colorFromTriplet(int color, float alpha = 1.0f) 
    { 
        // Unpacks 0xRRGGBB into 0-1 channels. For example, 0xFF8000 gives (1, 128/255 ≈ 0.502, 0).
        return new Color(((color >> 16) & 0xFF) / 255.0f, ((color >> 8) & 0xFF) / 255.0f, (color & 0xFF) / 255.0f, alpha); 
    }

    /// <summary>
    /// n is treated as a 0-1 fraction and clamped, and the eased value is mapped onto start..end.
    /// Example: n 0.5 eases to 0.5, so start 10 and end 20 return 15.
    /// </summary>
    static public float smoothstep(float n, float start, float end)
    {
        n = clamp(n, 0.0f, 1.0f);
        return (n * n * (3.0f - 2.0f * n)) * (end - start) + start;
    }

    static public void trace(params object[] args)
    {
        string out_str = string.Empty;
        foreach(object o in args)
        {
            // Null arguments print as a marker instead of throwing on ToString.
            if(o == null)
            {
                out_str += "(null) ";
            }
            else
            {
                out_str += o.ToString() +" ";
            }
        }
        // Output longer than 16000 characters is logged as several consecutive Debug.Log entries
        // of that size, followed by the remainder.
        while(out_str.Length > 16000)
        {
            Debug.Log(out_str.Substring(0,16000));
            out_str = out_str.Substring(16000);
        }
        Debug.Log(out_str);
    }

    static public void shuffle<T>(List<T> list)
    {
        // Swaps each slot except the last with an index picked by InputHandler.rand(i + 1, Count).
        // Lists with zero or one item are left untouched.
        for (int i = 0; i < list.Count-1; i++)
        {
            int j = InputHandler.rand(i + 1, list.Count);
            T v = list[i];
            list[i] = list[j];
            list[j] = v;
        }
    }

    

    /// <summary>
    /// Auto-repeat state for one input source. repeat returns the input on the first call it
    /// appears, then zero until initial_timeout calls pass, then the input every repeat_timeout
    /// calls while it stays the same. A zero input resets the state. Example with 20 and 5, held
    /// from call 1: it fires on calls 1, 21, 26, 31 and so on. A change to a different non-zero
    /// input fires at once and restarts the initial delay.
    /// </summary>
    private struct RepeatInfo<T>
    {
        private T current;
        private T zero;
        private int timeout;
        private int initial_timeout;
        private int repeat_timeout;

        public RepeatInfo(T zero, int initial_timeout, int repeat_timeout)
        {
            this.zero = zero;
            this.current = zero;
            this.timeout = 0;
            this.initial_timeout = initial_timeout;
            this.repeat_timeout = repeat_timeout;
        }

        public T repeat(T input)
        {
            // Comparison uses Equals, so for a struct T the match against zero is by value.
            if (input.Equals(this.zero))
            {
                this.current = zero;
                this.timeout = 0;
                return zero;
            }

            if (!(input.Equals(current)))
            {
                current = input;
                timeout = initial_timeout;
                return current;
            }

            timeout--;

            if(timeout <= 0)
            {
                timeout = repeat_timeout;
                
                return current;
            }

            return zero;

        }
    }
    static private Hashtable repeat_infos;
    /// <summary>
    /// RepeatInfo is a struct, so the copy taken from the table is updated and then written back;
    /// without the write-back the countdown would never advance. zero and the timeouts are fixed by
    /// the first call for a name, and later arguments are ignored. A name must always be used with
    /// the same T, or the unboxing cast throws.
    /// </summary>
    static public T keyRepeat<T>(string name, T zero, int initial_timeout, int repeat_timeout, T current) 
    {

        if(repeat_infos == null)
        {
            repeat_infos = new Hashtable();
        }

        RepeatInfo<T> info;

        if(repeat_infos.ContainsKey(name))
        {
            info = (RepeatInfo<T>)repeat_infos[name];
        }
        else
        {
            info = new RepeatInfo<T>(zero, initial_timeout, repeat_timeout);
        }
        T ret = info.repeat(current);

        repeat_infos[name] = info;

        return ret;
    }


    /// <summary>
    /// Copies the keys into a new list, so later changes to the dictionary do not affect it.
    /// </summary>
    public static List<K> keysList<K, V>(Dictionary<K, V>.KeyCollection keys)
    {
        K[] ret = new K[keys.Count];
        keys.CopyTo(ret, 0);
        return new List<K>(ret);;
    }

    public static T randOf<T>(T[] items)
    {
        return items[InputHandler.rand(0, items.Length)];
    }

    public static T randOf<T>(List<T> items)
    {
        return items[InputHandler.rand(0, items.Count)];
    }

    static private Hashtable recently_exhausted;
    /// <summary>
    /// Picks from of, skipping items in the name's recent history, then records the pick. The
    /// history keeps at most of.Count * to_exhaust entries by dropping the oldest. Example: 10
    /// items with 0.5 keeps the last 5 picks out of each new draw.
    /// </summary>
    static public T randOfExhausted<T>(string name, float to_exhaust, List<T> of)
    {
        if(recently_exhausted == null)
        {
            recently_exhausted = new Hashtable();
        }

        List<T> recents;
        if(recently_exhausted.ContainsKey(name))
        {
            recents = (List<T>)recently_exhausted[name];
        }
        else
        {
            recents = new List<T>();
        }
        T del;
        do
        {
            del = randOf<T>(of);
        }
        while(recents.Contains(del));
        recents.Add(del);

        if(recents.Count > (float)of.Count*to_exhaust)
        {
            recents.RemoveAt(0);
        }
        recently_exhausted[name] = recents;
        
        return del;
    }

    /// <summary>
    /// Keys the results by asset name. When several assets share a name, the later one in the array
    /// overwrites the earlier.
    /// </summary>
    static public Dictionary<string, T> loadAllFromPath<T>(string path) where T : UnityEngine.Object
    {
        T[] assets = Assets.loadAllFromPath<T>(path);

        Dictionary<string, T> ret = new Dictionary<string, T>();

        foreach(T asset in assets)
        {
            ret[asset.name] = asset;
        }
        return ret;
    }

    static public Dictionary<string, T> loadSpriteSheet<T>(string path) where T : UnityEngine.Object
    {
        T[] assets = Assets.loadSpriteSheet<T>(path);

        Dictionary<string, T> ret = new Dictionary<string, T>();

        foreach(T asset in assets)
        {
            ret[asset.name] = asset;
        }
        return ret;
    }

    /// <summary>
    /// Greedy word wrap on single spaces: a line breaks before any word that would push the width
    /// past max_width, and the trailing space is removed. A word longer than max_width stays whole.
    /// Text that already contains '\n' is wrapped line by line. Example: "aa bb cc" with max_width
    /// 5 gives "aa bb\ncc".
    /// </summary>
    static public string wrapText(string s, int max_width, char newline_char = '\n')
    {
        string build = string.Empty;

        if(s.IndexOf("\n") != -1)
        {
            foreach(string split in s.Split(newline_char))
            {
                build += wrapText(split, max_width, '\n') + newline_char;
            }
            // Drops the separator appended after the last piece.
            return build.Substring(0, build.Length - 1);
        }
        
        int last_start = 0;
        int start = 0;
        int width = 0;
        while(last_start < s.Length)
        {
            start = s.IndexOf(" ", last_start);
            if(start == -1) start = s.Length;
            if(width + (start - last_start) > max_width)
            {
                if(build.EndsWith(" "))
                {
                    build = build.Substring(0, build.Length - 1);
                }
                build += newline_char;
                width = 0;
            }
            build += s.Substring(last_start, start - last_start) + " ";
            // Counts the word plus the space that follows it, matching what was appended to build.
            width += (start + 1 )- last_start;
            last_start = start + 1;
        }
        
        if(build.EndsWith(" "))
        {
            return build.Substring(0, build.Length - 1);
        }
        return build;
    }

    static public string[] splitLines(string text)
    {
        return text.Split('\n');
    }

    /// <summary>
    /// Returns (longest line length, line count). An empty string still counts as one line of width
    /// 0.
    /// </summary>
    static public Vect2i textSize(string[] split_text)
    {
        int max_chars = 0;
        int lines = 0;
        foreach(string line in split_text)
        {
            lines++;
            if(line.Length > max_chars)
            {
                max_chars = line.Length;
            }
        }
        return new Vect2i(max_chars, lines);
    }

    static public Vect2i textSize(string text)
    {
        return textSize(splitLines(text));
    }

    /// <summary>
    /// Concatenates the key string for each index in items. An index outside 0-3 throws.
    /// </summary>
    static public string buildHash(List<int> items)
    {
        string[] keys = { "b",
        "u",
        "tt",
        "s"};
        string ret = string.Empty;

        foreach(int i in items)
        {
            ret += keys[i];
        }

        return ret;

    }

}
