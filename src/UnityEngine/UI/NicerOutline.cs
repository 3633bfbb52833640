/*
 * UI mesh effect that draws eight offset copies of a graphic's triangles in the effect colour
 * behind the original, giving an outline. ModifyMesh takes the vertex stream, ModifyVertices adds
 * the copies through ApplyShadow, and the stream is rebuilt. Each property setter marks the
 * graphic's vertices dirty, so the mesh is built again.
 */
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Effects/Nicer Outline")]
	public class NicerOutline : BaseMeshEffect
	{
		[SerializeField]
		private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		
		[SerializeField]
		private Vector2 m_EffectDistance = new Vector2(1f, -1f);
		
		[SerializeField]
		private bool m_UseGraphicAlpha = true;
		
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

		public Vector2 effectDistance
		{
			get {return m_EffectDistance;}
			set
			{
				// Each axis is clamped to the range -600 to 600; an unchanged value returns
				// without a rebuild.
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
		
		public bool useGraphicAlpha
		{
			get { return m_UseGraphicAlpha; }
			set 
			{
				m_UseGraphicAlpha = value;
				
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}
		
		/// <summary>
		/// For each vertex in the range, appends an unchanged copy to the end and overwrites the
		/// original slot with the shifted, recoloured copy. The outline thus stays earlier in the
		/// list and the untouched vertices move to the back.
		/// </summary>
		protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
		{
			//Fast path to avoid capacity expansion (and memory allocation) when the list needs no capacity.
			var neededCapacity = verts.Count * 2;
			if (verts.Capacity < neededCapacity)
				verts.Capacity = neededCapacity;
			
			for (var i = start; i < end; ++i)
			{
				var v = verts[i];
				verts.Add(v);
				
				var p = v.position;
				p.x += x;
				p.y += y;
				v.position = p;
				var newColor = color;
				if(m_UseGraphicAlpha)
					newColor.a = (byte) ((newColor.a * verts[i].color.a) / 255);
				v.color = newColor;
				verts[i] = v;
			}
		}
		
		public override void ModifyMesh(VertexHelper vertexHelper)
		{
			if (!IsActive())
				return;
			
			var verts = new List<UIVertex>();
			vertexHelper.GetUIVertexStream(verts);
			
			ModifyVertices(verts);
			
			vertexHelper.Clear();
			vertexHelper.AddUIVertexTriangleStream(verts);
		}
		
		public void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
				return;
			
			var text = GetComponent<Text>();
			var best = 1f;
			// With best fit, the offset shrinks with the font: a used size of 20 and a maximum of
			// 41 give 0.5, so a distance of (1, -1) shifts by 0.5.
			if (text && text.resizeTextForBestFit)
				best = text.cachedTextGenerator.fontSizeUsedForBestFit / (float)(text.resizeTextMaxSize - 1);
            float x = effectDistance.x * best;
            float y = effectDistance.y * best;

            // Each pass shifts the untouched copies the previous pass appended. With 6 vertices,
            // the first pass works on 0 to 6 and the second on 6 to 12, and after eight passes
            // there are 54, with the original last and drawn on top.
            var start = 0;
			var end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, x, y);
			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, x, -y);
			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -x, y);
			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -x, -y);
			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, x, 0);
			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -x, 0);
			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, 0, y);
			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, 0, -y);
		}
	}
}
