/*
 * Draws an outline by adding eight offset, recoloured copies of the graphic's mesh behind it: four
 * diagonals, then left, right, up and down. Each ApplyShadow pass turns the most recent copy of
 * the original vertices into a shadow and appends a fresh copy, so the originals always end last
 * and render on top. Property setters mark vertices dirty so the mesh is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NicerOutline : BaseMeshEffect
{
    [SerializeField]
    private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
    [SerializeField]
    private Vector2 m_EffectDistance = new Vector2(1f, -1f);
    [SerializeField]
    private bool m_UseGraphicAlpha = true;
    #region Public properties
    /// <summary>
    /// Color for the effect
    /// </summary>
    public Color effectColor
    {
        get { return m_EffectColor; }
        set
        {
            m_EffectColor = value;
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }
    /// <summary>
    /// Effect distance
    /// </summary>
    public Vector2 effectDistance
    {
        get
        {
            return m_EffectDistance;
        }
        set
        {
            // Each component is clamped to the range -600 to 600. Assigning the current value
            // returns early, so no rebuild is triggered.
            if (value.x > 600)
                value.x = 600;
            if (value.x < -600)
                value.x = -600;
            if (value.y > 600)
                value.y = 600;
            if (value.y < -600)
                value.y = -600;
            if (m_EffectDistance == value)
                return;
            m_EffectDistance = value;
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }
    /// <summary>
    /// Should the shadow inherit the alpha from the graphic?
    /// </summary>
    public bool useGraphicAlpha
    {
        get
        {
            return m_UseGraphicAlpha;
        }
        set
        {
            m_UseGraphicAlpha = value;
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }
    #endregion

    /// <summary>
    /// For each vertex in [start, end), an unshifted copy is appended and the original position is
    /// overwritten with the shadow. With six vertices and start 0, the result is entries 0 to 5 as
    /// shadow and 6 to 11 as original.
    /// </summary>
    protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
    {
        UIVertex vt;
        // Reserves room for twice the current count, so the loop's appends do not grow the list
        // one step at a time.
        var neededCpacity = verts.Count * 2;
        if (verts.Capacity < neededCpacity)
            verts.Capacity = neededCpacity;
        for (int i = start; i < end; ++i)
        {
            vt = verts[i];
            verts.Add(vt);
            Vector3 v = vt.position;
            v.x += x;
            v.y += y;
            vt.position = v;
            Color32 newColor = color;
            if (m_UseGraphicAlpha)
                newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
            vt.color = newColor;
            verts[i] = vt;
        }
    }

    protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
    {
        // Doubling cap size once is enough to avoid multiple resizes
        // Passing BaseMeshEffect's current verts' size is ideal, but likely less performant for this case due to carrying the unnecessary baggage of BaseMeshEffect's internal implementation
        var neededCpacity = verts.Count * 2;
        if (verts.Capacity < neededCpacity)
            verts.Capacity = neededCpacity;
        ApplyShadowZeroAlloc(verts, color, start, end, x, y);
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        // Flattened into a triangle list of three vertices per triangle, which
        // AddUIVertexTriangleStream expects back.
        var output = new List<UIVertex>();
        vh.GetUIVertexStream(output);

        Text text = GetComponent<Text>();
        float scale = 1;
        if (text && text.resizeTextForBestFit)
        {
            // Shrinks the outline with best-fit text. With a maximum size of 41 and a used size of
            // 20, the scale is 0.5, so a distance of (1,-1) becomes (0.5,-0.5).
            scale = (float)text.cachedTextGenerator.fontSizeUsedForBestFit / (text.resizeTextMaxSize - 1);
        }

        float shadowX = effectDistance.x * scale;
        float shadowY = effectDistance.y * scale;
        var start = 0;
        var end = output.Count;
        // Each later pass starts where the previous one ended, because end is taken before the
        // pass appends. A six-vertex mesh ends as 48 shadow vertices followed by the 6 originals.
        ApplyShadow(output, effectColor, start, output.Count, shadowX, shadowY);
        
        start = end;
        end = output.Count;
        ApplyShadow(output, effectColor, start, output.Count, shadowX, -shadowY);

        start = end;
        end = output.Count;
        ApplyShadow(output, effectColor, start, output.Count, -shadowX, shadowY);

        start = end;
        end = output.Count;
        ApplyShadow(output, effectColor, start, output.Count, -shadowX, -shadowY);

        start = end;
        end = output.Count;
        ApplyShadow(output, effectColor, start, output.Count, shadowX, 0f);

        start = end;
        end = output.Count;
        ApplyShadow(output, effectColor, start, output.Count, -shadowX, 0f);

        start = end;
        end = output.Count;
        ApplyShadow(output, effectColor, start, output.Count, 0f, shadowY);

        start = end;
        end = output.Count;
        ApplyShadow(output, effectColor, start, output.Count, 0f, -shadowY);

        // The mesh is replaced entirely with the expanded stream.
        vh.Clear();
        vh.AddUIVertexTriangleStream(output);
    }
}
