/*
 * Builds a bronze sprite from the Rested status effect's icon and caches it. Null comes back when
 * the source is missing or building fails, and the next call then tries again. The icon's atlas
 * region is drawn into a temporary render texture, read back into a new texture, run through
 * Bronze.Recolour as RGBA bytes, and wrapped in a sprite at the source's pixels per unit.
 */
using System;
using UnityEngine;

namespace Kinsmen;

/// <summary>
/// The bronze knot, built once from the game's own Rested icon: its alpha is kept
/// and its colours are remapped to bronze, see <see cref="Bronze"/>.
/// </summary>
static class KnotIcon
{
    private static Sprite _made;

    public static Sprite Make()
    {
        if (_made != null)
            return _made;
        var rested = UnityNull.OrNull(ObjectDB.instance)?.GetStatusEffect(SEMan.s_statusEffectRested);
        var art = rested != null ? rested.m_icon : null;
        if (art == null || art.texture == null)
            return null;
        RenderTexture copy = null;
        var previous = RenderTexture.active;
        try
        {
            // The icon inside its atlas, copied to a render texture so it can be read back.
            var atlas = art.packed ? art.textureRect : art.rect;
            var source = art.texture;
            copy = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Graphics.Blit(source, copy);
            // ReadPixels reads from whichever render texture is active, so the copy is made active
            // first; the finally block puts the earlier one back.
            RenderTexture.active = copy;
            var w = Mathf.RoundToInt(atlas.width);
            var h = Mathf.RoundToInt(atlas.height);
            var texture = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = "Kinsmen knot" };
            texture.ReadPixels(new Rect(atlas.x, atlas.y, w, h), 0, 0);
            var raw = texture.GetPixels32();
            // Bronze.Recolour takes a flat RGBA byte array, so the Color32 values are unpacked
            // here and packed back afterwards.
            var pixels = new byte[raw.Length * 4];
            for (var i = 0; i < raw.Length; i++)
            {
                pixels[i * 4] = raw[i].r;
                pixels[i * 4 + 1] = raw[i].g;
                pixels[i * 4 + 2] = raw[i].b;
                pixels[i * 4 + 3] = raw[i].a;
            }
            Bronze.Recolour(pixels);
            for (var i = 0; i < raw.Length; i++)
                raw[i] = new Color32(pixels[i * 4], pixels[i * 4 + 1], pixels[i * 4 + 2], pixels[i * 4 + 3]);
            texture.SetPixels32(raw);
            texture.Apply(false, false);
            _made = Sprite.Create(texture, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), art.pixelsPerUnit);
            _made.name = "Kinsmen knot";
            return _made;
        }
        catch (Exception e)
        {
            Plugin.WarnOnce("making the bronze knot from the game's Rested icon, the Blocking icon stands in", e);
            return null;
        }
        finally
        {
            // This runs on success and on failure, so the caller's active render texture is
            // restored and the temporary one is released either way.
            RenderTexture.active = previous;
            if (copy != null)
                RenderTexture.ReleaseTemporary(copy);
        }
    }
}
