/*
 * Draws 2D lines with optional arrowheads, circles, arcs and concentric arc waves through Unity's
 * immediate-mode GL calls. Public entry points lazily create one shared alpha-blended material
 * with culling off and no depth writes, then choose a path from LineParams. That path is either
 * solid or dashed, and a thickness of exactly 1 gives GL.LINES hairlines while any other thickness
 * gives quads of that width. Private Get...Verts methods compute vertex arrays in the XY plane,
 * and the Draw methods stream them between GL.Begin and GL.End. Arrowhead shapes are cached in
 * arrowsVerts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Model;

public static class GLDrawing{

	private static bool isInitialized = false;

    private static Material blendMaterial;
    private static Material lineMaterial;
    private static Texture tempTexture512;
	/// <summary>
	/// One cache per arrow type, index 0 or 1, keyed by the already tripled thickness; any other
	/// type index falls outside this two-element array.
	/// </summary>
	private static Dictionary<float,Vector3[]>[] arrowsVerts = {new Dictionary<float,Vector3[]>(), new Dictionary<float,Vector3[]>()};

	private static float SQRT3 = Mathf.Sqrt(3);
	/// <summary>
	/// HideAndDontSave keeps the material out of the hierarchy and out of saved scenes. Blending by
	/// source alpha lets a color's alpha fade the drawing.
	/// </summary>
	private static void Initialize()
	{
		Shader shader = Shader.Find("Hidden/Internal-Colored");


	    lineMaterial = new Material(shader);
	    lineMaterial.hideFlags = HideFlags.HideAndDontSave;
	    lineMaterial.SetInt("_SrcBlend",(int) UnityEngine.Rendering.BlendMode.SrcAlpha);
	    lineMaterial.SetInt("_DstBlend",(int)  UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
	    lineMaterial.SetInt("_Cull",(int)UnityEngine.Rendering.CullMode.Off);
	    lineMaterial.SetInt("_ZWrite",0);


		isInitialized = true;
	}

	public static void Test()
	{

		Debug.Log("all ok");
	}

	/// <summary>
	/// Places dashes starting at offset plus each multiple of dash + gap along the line. A
	/// thickness of 1 yields two points per dash; any other thickness yields four quad corners per
	/// dash.
	/// </summary>
	private static Vector3[] GetDashedLineVerts(Vector3 from, Vector3 to, float dash, float gap, float thickness=1 ,float offset = 0){
		var distance = Vector3.Distance(from, to);
        
        var period = dash + gap;
        offset %= period;
        // C# % keeps the dividend's sign, so a negative offset is shifted up into 0 to period; for
        // example, period 5 with offset -1 becomes 4.
        if(offset < 0) offset += period;
        // Counts dashes starting between offset and the end; a line no longer than offset gives 0.
        var numDashes = (int) Mathf.Ceil((distance-offset) / period);

        Vector3 dashStart;
        if( offset == 0){
        	dashStart = from;
        } else if(offset > gap){
            dashStart = Vector3.MoveTowards(from, to, offset - period);
            numDashes++;
        } else {
            dashStart = Vector3.MoveTowards(from, to, offset);
        }
        if(numDashes == 0) return new Vector3[0];

		Vector3[] verts;
		int arraySize;
        
		if(thickness == 1) { 
        	arraySize = numDashes * 2;
            verts = new Vector3[arraySize];
            for(var i = 0; i < arraySize; i+=2){
            	verts[i] = dashStart;
                verts[i+1] = Vector3.MoveTowards (dashStart,to,dash);
                dashStart = Vector3.MoveTowards (dashStart, to, period);
            }
            if(offset > gap) {
            	verts[0] = from;
            }
		} else {
        	arraySize = numDashes * 4;
        	verts = new Vector3[arraySize];
        	// Half-thickness perpendicular in the XY plane, ignoring z; equal endpoints normalize
        	// to a zero vector, collapsing the quads. Corners go side A start, side A end, side B
        	// end, side B start, walking around each quad as GL.QUADS needs.
        	var perpendicular = new Vector3(from.y-to.y,to.x-from.x,0).normalized * thickness/2;
            for(var i = 0; i < arraySize; i+=4){
            	verts[i] = dashStart + perpendicular;
                verts[i+1] = Vector3.MoveTowards (dashStart,to,dash) + perpendicular;
                verts[i+2] = verts[i+1] - 2 * perpendicular;
                verts[i+3] = verts[i] - 2 * perpendicular;
                dashStart = Vector3.MoveTowards (dashStart, to, period);
            }
            if(offset > gap) {
            	verts[0] = from + perpendicular;
                verts[3] = from - perpendicular;
            }
		}
        return verts;
	}

	/// <summary>
	/// Uses sin for x and cos for y, so angle 0 points along +y and growing radian angles turn
	/// toward +x. Equal start and end angles mean a full circle.
	/// </summary>
	private static Vector2[] GetSolidArcVerts(Vector2 center, float radius, float startAngle, float endAngle, float thickness, float maxSubDistance)
    {
		if(startAngle == endAngle){
			startAngle = 0;
            endAngle = 2 * Mathf.PI;
		} else {
			startAngle %= 2*Mathf.PI;
			endAngle %= 2*Mathf.PI;
			// Keeps the sweep positive, so an end angle below the start wraps around instead of
			// drawing backwards, and one that wraps onto the start makes a full turn.
			if (endAngle <= startAngle) endAngle+= 2*Mathf.PI;
		}

        var deltaAngle = endAngle - startAngle;
        var arch = radius * deltaAngle;
        // Aims for one segment per maxSubDistance of arc length, clamped to 12 to 72. For example,
        // a full circle of radius 100 has arc 628; divided by 15 it rounds to 42 segments, giving
        // 84 line points or 168 quad corners.
        var numSubdivisions = Math.Max(12, Mathf.Min(72, Mathf.RoundToInt(arch/maxSubDistance)));
        var angleStep = deltaAngle/numSubdivisions;
        numSubdivisions *= (thickness == 1) ? 2 : 4;

        Vector2[] verts = new Vector2[numSubdivisions];
        Vector2 startPoint;
        int vertCount = 0;
        if(thickness == 1){
            startPoint = new Vector2(center.x + radius * Mathf.Sin(startAngle), center.y + radius * Mathf.Cos(startAngle));
            var angle = startAngle + angleStep;
            while(vertCount < numSubdivisions) {
                verts[vertCount++] = startPoint;
                startPoint = verts[vertCount++] = new Vector2(center.x + radius * Mathf.Sin(angle), center.y + radius * Mathf.Cos(angle));
                angle += angleStep;
            }
        } else {
        	// The ring spans radius ± thickness/2. Each step writes outer start, outer next, inner
        	// next and inner start, with the inner start stored first in the fourth slot.
        	var innerRadius = radius - thickness/2;
            radius += thickness/2;
            startPoint = new Vector2(center.x + radius * Mathf.Sin(startAngle), center.y + radius * Mathf.Cos(startAngle));
            var innerStartPoint = new Vector2(center.x + innerRadius * Mathf.Sin(startAngle), center.y + innerRadius * Mathf.Cos(startAngle));
            var angle = startAngle + angleStep;
            while(vertCount < numSubdivisions) {
            	try{
	                verts[vertCount + 3] = innerStartPoint;
	                verts[vertCount++] = startPoint;
	                startPoint = verts[vertCount++] = new Vector2(center.x + radius * Mathf.Sin(angle), center.y + radius * Mathf.Cos(angle));
	                innerStartPoint = verts[vertCount++] = new Vector2(center.x + innerRadius * Mathf.Sin(angle), center.y + innerRadius * Mathf.Cos(angle));
	                vertCount++;
				}catch (Exception e){
					Debug.Log(e);
				}
                angle += angleStep;
            }
        }
        return verts;
    }

    /// <summary>
    /// The numDashSubdivisions argument is always overwritten with dash / 4 rounded, and at least 1.
    /// The dash count is kept between 12 and 72, so real dash lengths differ from the requested ones.
    /// </summary>
    private static Vector2[] GetDashedCircleVerts(Vector2 center, float radius, float dash, float gap, float thickness, int numDashSubdivisions = 4, float offset = 0){
        var circumference = 2*radius * Mathf.PI;
        var period = dash + gap;
        // Converts offset from arc length to radians, which reduces to offset / radius; offset 10
        // on radius 50 turns the pattern 0.2 rad.
        var offsetAngle = 2 * Mathf.PI * offset / circumference;
        // With radius 50, dash 8 and gap 4, a circumference of 314.16 over period 12 rounds to 26
        // dashes. Each dash has round(8/4) = 2 subdivisions, giving 104 line points, and spans
        // 2π/26 × 8/12 ≈ 0.161 rad.
        var numDashes = Math.Max(12, Mathf.Min(72, Mathf.RoundToInt(circumference/period)));
        numDashSubdivisions = Math.Max(1, Mathf.RoundToInt(dash / 4));
        var fullDashTotalSubdivisions = numDashes * numDashSubdivisions;
        Vector2[] verts = new Vector2[fullDashTotalSubdivisions * ((thickness==1) ? 2 : 4)];
        // With at most 72 dashes, this logging is reached only through large subdivision counts;
        // quads need 14 or more subdivisions, a dash of at least 54.
        if(verts.Length > 4000) Debug.Log("mamy cię " + numDashes);
        var angleStep = 2 * Mathf.PI /numDashes;
        var angleStepDash = angleStep * dash/period;
        var angleStepDashSubdevided = angleStepDash / numDashSubdivisions;
        
        Vector2 point;
        int vertCount = 0;
        if(thickness == 1){
	        for(var i = 0; i< numDashes; i++){
	            point = new Vector2(center.x + radius * Mathf.Sin(offsetAngle + angleStep * i), center.y + radius * Mathf.Cos(offsetAngle + angleStep * i));
	            for( var j=0; j<numDashSubdivisions; j++) {
	                verts[vertCount++] = point;
	                point = new Vector2(center.x + radius * Mathf.Sin(offsetAngle + angleStep*i + angleStepDashSubdevided * (j+1)), center.y + radius * Mathf.Cos(offsetAngle + angleStep*i + angleStepDashSubdevided * (j+1)));  
	                verts[vertCount++] = point;
	            }
	        }
		} else {
			var offsetThickness = thickness/2;
			for(var i = 0; i< numDashes; i++){
	            for( var j=0; j<numDashSubdivisions; j++) {
	                // Each subdivision becomes one quad between radius + thickness/2 and radius −
	                // thickness/2, in outer-start, outer-end, inner-end, inner-start order.
	                verts[vertCount++] = new Vector2(center.x + (radius+offsetThickness) * Mathf.Sin(offsetAngle + angleStep*i + angleStepDashSubdevided * j), center.y + (radius+offsetThickness) * Mathf.Cos(offsetAngle + angleStep*i + angleStepDashSubdevided * j)); 
	                verts[vertCount++] = new Vector2(center.x + (radius+offsetThickness) * Mathf.Sin(offsetAngle + angleStep*i + angleStepDashSubdevided * (j+1)), center.y + (radius+offsetThickness) * Mathf.Cos(offsetAngle + angleStep*i + angleStepDashSubdevided * (j+1)));    
	                verts[vertCount++] = new Vector2(center.x + (radius-offsetThickness) * Mathf.Sin(offsetAngle + angleStep*i + angleStepDashSubdevided * (j+1)), center.y + (radius-offsetThickness) * Mathf.Cos(offsetAngle + angleStep*i + angleStepDashSubdevided * (j+1)));        
	                verts[vertCount++] = new Vector2(center.x + (radius-offsetThickness) * Mathf.Sin(offsetAngle + angleStep*i + angleStepDashSubdevided * j), center.y + (radius-offsetThickness) * Mathf.Cos(offsetAngle + angleStep*i + angleStepDashSubdevided * j));    
	            }
	            
	        }
		}
        
        return verts;
    }

    private static void DrawDashedLine(Vector3 from, Vector3 to, float dash, float gap, float thickness, Color color, float offset = 0){
    	var verts = GetDashedLineVerts(from, to, dash, gap, thickness, offset);
        GL.Begin( thickness == 1 ? GL.LINES : GL.QUADS);
        GL.Color(color);
        foreach ( var v in verts) GL.Vertex(v);
        GL.End();
    }

    private static void DrawSolidLine(Vector3 from, Vector3 to, float thickness, Color color){
        if(thickness == 1) {
            GL.Begin(GL.LINES);
            
            GL.Color(color);
            GL.Vertex3(from.x,from.y,0);
            GL.Vertex3(to.x,to.y,0);
        } else {
            GL.Begin(GL.QUADS);
            
            GL.Color(color);
            
            var s = GetSolidLineVerts(from, to, thickness);
            
            GL.Vertex3(s[0].x,s[0].y,0);
            GL.Vertex3(s[1].x,s[1].y,0);
            GL.Vertex3(s[2].x,s[2].y,0);
            GL.Vertex3(s[3].x,s[3].y,0);
        }
        GL.End();
    }

    /// <summary>
    /// Moving from toward to by their full distance lands on to, so the quad covers the whole line.
    /// </summary>
    private static Vector3[] GetSolidLineVerts(Vector3 from,Vector3 to, float thickness){
		var perpendicular = new Vector3(from.y-to.y,to.x-from.x,0).normalized * thickness/2;
		var dist = Vector3.Distance(from, to);
        return new Vector3[]{
            from + perpendicular,
            Vector3.MoveTowards(from,to, dist) + perpendicular,
            Vector3.MoveTowards(from,to, dist) - perpendicular,
            from - perpendicular
        };
    }
        

    /// <summary>
    /// Start and end angles both 0 make DrawSolidArc draw a full circle. When animated,
    /// Time.frameCount serves as the arc-length offset, so the dashes rotate one unit per frame.
    /// </summary>
    public static void DrawCircle(Vector2 center, float radius, LineParams mode){
        if(!isInitialized) Initialize();
        if(mode.isContinious){
			DrawSolidArc(center, radius, 0, 0, mode.color, mode.thickness);
        } else {
			DrawDashedCircle(center, radius, mode.dash, mode.gap, mode.thickness, mode.color, (mode.isAnimated) ? Time.frameCount : mode.offset);
        }
    }
    /// <summary>
    /// Dash settings in mode are not used; the arc is always solid.
    /// </summary>
    public static void DrawArc(Vector2 center, float radius, float startAngle, float endAngle, LineParams mode){
        if(!isInitialized) Initialize();
		DrawSolidArc(center, radius, startAngle, endAngle, mode.color, mode.thickness);
    }
    public static void DrawWave(Vector2 center, float radiusIn, float radiusOut, float radiusStep, float startAngle, float endAngle, LineParams mode){
        // Draws arcs from radiusIn to radiusOut inclusive; for example, 10 to 30 in steps of 10
        // gives radii 10, 20 and 30. radiusStep must be positive for the loop to end.
        for ( var r = radiusIn; r <= radiusOut; r+=radiusStep){
            DrawArc(center, r, startAngle, endAngle, mode);
        }

    }
    private static void DrawSolidArc(Vector2 center, float radius, float startAngle, float endAngle, Color color, float thickness){
        var verts = GetSolidArcVerts(center, radius, startAngle, endAngle, thickness, 15);
        if(verts == null ) return;
        lineMaterial.SetPass(0);
        GL.Begin( thickness == 1 ? GL.LINES : GL.QUADS);
        GL.Color(color);
        foreach ( var v in verts) GL.Vertex(v);
        GL.End();
    }

    public static void DrawLine(Vector3 from, Vector3 to, LineParams mode){
        if(!isInitialized) Initialize();
        
        // This pass stays active for the dashed or solid line drawn below, which set none
        // themselves.
        lineMaterial.SetPass(0);
        var fromOffset = 0f;
        var toOffset = 0f;
        // An arrow index of −1 means none. Otherwise the arrow is drawn and the endpoint is pulled
        // inward by the returned length, so the line stops at the arrow's base or notch instead of
        // running to the tip.
        if(mode.fromArrow != -1) {fromOffset = DrawArrow(from, to, mode.thickness, mode.color, mode.fromArrow);from = Vector3.MoveTowards(from, to, fromOffset);}
        if(mode.toArrow != -1) {toOffset = DrawArrow(to, from, mode.thickness, mode.color, mode.toArrow);to = Vector3.MoveTowards(to, from, toOffset);}
        
        if(mode.isContinious){
        	DrawSolidLine(from, to, mode.thickness, mode.color);
        } else {
        	// Animated dashes use Time.frameCount as the offset, so the pattern advances one unit
        	// toward to each frame and repeats every dash + gap frames.
        	DrawDashedLine(from, to, mode.dash, mode.gap, mode.thickness, mode.color, (mode.isAnimated) ? Time.frameCount : mode.offset);
        }
    }

    /// <summary>
    /// Draws a filled arrowhead with its tip at pos, sized from three times the line thickness, and
    /// returns how far the line end must retreat.
    /// </summary>
    private static float DrawArrow(Vector3 pos, Vector3 from, float thickness, Color color, int type){
    	
    	thickness *= 3;
    	Vector3[] arrow;
        float toOffset = 0;
        // In both shapes arrow[2].x equals the retreat length, so a cache hit recovers it from the
        // stored vertices.
        if( arrowsVerts[type].ContainsKey(thickness)){
			arrow = arrowsVerts[type][thickness];
			toOffset = arrow[2].x;
        } else {
        	arrow = new Vector3[4];
        	
			switch (type){
				// Type 0 is an equilateral triangle of side 2t, with its tip at the origin and its
				// base at x = t√3. The third corner is the base midpoint, so the quad draws as a
				// triangle. Thickness 1 gives t = 3 and a retreat of about 5.2.
				case 0: //std arrow
					toOffset = thickness * SQRT3;
					arrow[0] = Vector3.zero;
                    arrow[1] = new Vector3(toOffset, thickness, 0);
                    arrow[2] = new Vector3(toOffset, 0, 0);
                    arrow[3] = new Vector3(toOffset, -thickness, 0);
				break;
                // Moves the third corner to half depth, giving a notched head; the retreat is
                // halved so the line ends at the notch, about 2.6 for thickness 1.
                case 1:
				    toOffset = thickness * SQRT3;
                    arrow[0] = Vector3.zero;
                    arrow[1] = new Vector3(toOffset, thickness, 0);
                    arrow[2] = new Vector3(toOffset/2, 0, 0);
                    arrow[3] = new Vector3(toOffset, -thickness, 0);
                    toOffset *= 0.5f;
				break;
			}
			arrowsVerts[type].Add(thickness, arrow);
		}
		var modMatrix = Matrix4x4.identity;
        // Turns the shape's −x axis onto the direction from from to pos, so the body, built along
        // +x, lies back along the line. The cast drops z from that direction.
        var angle = Quaternion.FromToRotation(Vector3.left,(Vector2)(pos-from));
        modMatrix.SetTRS(pos, angle, Vector3.one);
        lineMaterial.SetPass(0);
		GL.Begin( GL.QUADS);
        GL.Color(color);

        foreach ( var v in arrow) {
        	var vert = modMatrix.MultiplyPoint(v);
        	vert.z = 0;
        	GL.Vertex(vert);
        }
        GL.End();
        return toOffset;
    }


    private static void DrawDashedCircle(Vector3 center, float radius, float dash, float gap, float thickness, Color color, float offset){
        var verts = GetDashedCircleVerts(center, radius, dash, gap, thickness, 4, offset);
        lineMaterial.SetPass(0);
        GL.Begin( thickness == 1 ? GL.LINES : GL.QUADS);
        GL.Color(color);
        foreach ( var v in verts) GL.Vertex3(v.x, v.y, 0);
        GL.End();
    }
}
