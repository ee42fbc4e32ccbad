/*
 * Builds an outline from repeated ApplyShadow calls placed on concentric rings. Ring i has radius
 * i / circleCount of effectDistance and firstSample + (i - 1) * sampleIncrement evenly spaced
 * samples.
 */
using UnityEngine;
using System.Collections.Generic;

public class CircleOutline : ModifiedShadow {

    [SerializeField]
    private int m_circleCount = 2;
    [SerializeField]
    private int m_firstSample = 4;
    [SerializeField]
    private int m_sampleIncrement = 2;
    /// <summary>
    /// Setters clamp the value and mark the vertices dirty; ModifyVertices reads the serialized
    /// fields directly.
    /// </summary>
    public int circleCount {
        get { return m_circleCount; }
        set {
            m_circleCount = Mathf.Max(value, 1);
            if (graphic != null) {
                graphic.SetVerticesDirty();
            }
        }
    }
    public int firstSample {
        get { return m_firstSample; }
        set {
            m_firstSample = Mathf.Max(value, 2);
            if (graphic != null) {
                graphic.SetVerticesDirty();
            }
        }
    }

    public int sampleIncrement {
        get { return m_sampleIncrement; }
        set {
            m_sampleIncrement = Mathf.Max(value, 1);
            if (graphic != null) {
                graphic.SetVerticesDirty();
            }
        }
    }
    public override void ModifyVertices(List<UIVertex> verts) {
        if (!IsActive())
            return;

        // Total samples over all rings, an arithmetic series. Example: 4 first samples, an
        // increment of 2 and 2 rings give (8 + 2) * 2 / 2 = 10, that is 4 + 6.
        int addCount = (m_firstSample * 2 + m_sampleIncrement * (m_circleCount - 1)) * m_circleCount / 2;
        verts.Capacity = verts.Count * (addCount + 1);
        int start = verts.Count;
        int vIdx = 0;
        int sample = m_firstSample;
        var weightX = effectDistance.x/(float)circleCount;
        var weightY = effectDistance.y/circleCount;
        for (int circleIdx = 1; circleIdx <= m_circleCount; circleIdx++) {
            float x = weightX*circleIdx;
            float y = weightY*circleIdx;
            float deltaRad = Mathf.PI * 2 / sample;
            // Odd rings start half a step around. Example: 4 samples give deltaRad pi / 2, so ring
            // 1 starts at pi / 4.
            float rad = (circleIdx%2)*deltaRad*0.5f;
            for (int i = 0; i < sample; i++) {
                // Each call gets the next block of start vertices, stepping by the original vertex
                // count.
                int end = vIdx + start;
                ApplyShadow(verts, effectColor, vIdx, end, x*Mathf.Cos(rad), y*Mathf.Sin(rad));
                vIdx = end;
                rad += deltaRad;
            }
            sample += m_sampleIncrement;
        }
    }
}
