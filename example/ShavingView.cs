// What the Shaving game shows on the head, as characters: the stubble overlay over the beard (the texture the
// razor clears: # thick, + thin, - faint, . clean, x a nick), and the beard and cream heightfields
// (beard: # long hair, + short, . none; cream: o lathered, - thin, . none).
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

static class ShavingView
{
    /// <summary>
    /// Registered at load, this view runs after GridView and TextView.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Register() { Host.views.Add(Show); }

    static IEnumerable<string> Show(GameObject go)
    {
        var game = Shaving.Shaving.instance;
        // Only the running game's head object gets a view.
        if (game == null || game.head != go || game.stubble_pixels == null) yield break;
        int w = game.beard_map.width, h = game.beard_map.height;

        // the stubble, over the part of the texture the beard map covers
        var beard_pixels = game.beard_map.GetPixels();
        int left = w, right = 0, bottom = h, top = 0, clean = 0, stubble = 0, nicks = 0, gloss = 0;
        for (int i = 0; i < w * h; i++)
        {
            if (game.damage_pixels[i].a > 0) nicks++;
            if (game.specular_overlay.GetPixel(i % w, i / w).a > 0.3f) gloss++;
            // Nicks and gloss are counted over the whole texture, before the texels that are not
            // beard (red at or below 0.35) are skipped.
            if (beard_pixels[i].r <= 0.35f) continue;
            left = Mathf.Min(left, i % w); right = Mathf.Max(right, i % w);
            bottom = Mathf.Min(bottom, i / w); top = Mathf.Max(top, i / w);
            stubble++;
            if (game.stubble_pixels[i].a < 0.02f) clean++;
        }
        yield return "shaving: scene " + game.scene + ", stubble texels " + stubble + ", shaved clean " + clean + ", nicks " + nicks + ", wet " + gloss;
        // Rows step by 8 from the top down, aligned to multiples of 8. GetPixels starts at the
        // bottom row, so descending y prints the top first.
        for (int y = top - top % 8; y >= bottom - bottom % 8; y -= 8)
        {
            var line = new StringBuilder("stubble |");
            for (int x = left - left % 8; x <= right; x += 8)
            {
                float a = 0; bool nick = false;
                for (int j = 0; j < 8; j++)
                    for (int i = 0; i < 8; i++)
                    {
                        // Blocks that run past the edge reuse the last row or column.
                        int o = Mathf.Min(y + j, h - 1) * w + Mathf.Min(x + i, w - 1);
                        a += game.stubble_pixels[o].a / 64;
                        nick |= game.damage_pixels[o].a > 0;
                    }
                // A nick anywhere in the 8x8 block outranks the amount of stubble. The amount is
                // the mean alpha of the block's 64 texels.
                line.Append(nick ? 'x' : a >= 0.4f ? '#' : a >= 0.15f ? '+' : a >= 0.02f ? '-' : '.');
            }
            yield return line.ToString();
        }

        // the heightfields, over the part of the field the tools work on (rows: the field's x, from the nose down)
        var beard = Field(game, "beard");
        var cream = Field(game, "cream");
        // Every 12th cell within fixed bounds: 22 lines of 39 characters.
        for (int x = 130; x <= 382; x += 12)
        {
            var line = new StringBuilder("beard |");
            var lather = new StringBuilder(" cream |");
            for (int y = 25; y <= 487; y += 12)
            {
                line.Append(beard[x, y] >= 0.6f ? '#' : beard[x, y] > 0.05f ? '+' : '.');
                lather.Append(cream[x, y] > 0.5f ? 'o' : cream[x, y] > 0.05f ? '-' : '.');
            }
            yield return line.ToString() + lather;
        }
    }

    static float[,] Field(Shaving.Shaving game, string name)
    {
        // The field is private and read by reflection, so renaming it breaks this view at run
        // time.
        var heightfield = (Shaving.Heightfield)typeof(Shaving.Shaving).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        return heightfield.field;
    }
}
