/*
 * Builds a text outline by appending copyCount shadow passes in the outline colour to the glyph
 * vertices, then refills the mesh from the enlarged triangle stream; an inactive component leaves
 * the mesh untouched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BranoTo.Utils
{
	[RequireComponent(typeof(Text))]
	[AddComponentMenu("UI/Effects/RichOutline")]
	public class RichOutline : Outline
	{
		[SerializeField]
		private int copyCount = 16;

		public override void ModifyMesh( Mesh mesh )
		{
			if( !IsActive() )
			{
				return;
			}

			var vertexList = new List<UIVertex>();
			using( var vertexHelper = new VertexHelper( mesh ) )
			{
				vertexHelper.GetUIVertexStream( vertexList );
			}

			int start = 0;
			int end = vertexList.Count;
			for( int i = 0; i < copyCount; ++i )
			{
				// Each pass works on the vertices added by the pass before it, starting with the
				// original text, and steps by a fraction of a full turn scaled by effectDistance;
				// with 16 copies, i=4 gives (effectDistance.x, 0).
				var tx = Mathf.Sin( ( 2f * Mathf.PI ) * ( i / (float)copyCount ) ) * effectDistance.x;
				var ty = Mathf.Cos( ( 2f * Mathf.PI ) * ( i / (float)copyCount ) ) * effectDistance.y;

				ApplyShadow( vertexList, effectColor, start, vertexList.Count, tx, ty );
				start = end;
				end = vertexList.Count;
			}

			using( var vertexHelper = new VertexHelper() )
			{
				vertexHelper.AddUIVertexTriangleStream( vertexList );
				vertexHelper.FillMesh( mesh );
			}
		}
	}
}
