/*
 * Positions highlight strips over a 9x9 Match3 grid so they follow the mouse. One set covers the
 * column under the pointer and one covers the row. While the button is held, the strips fade in
 * with cosine easing over lambda seconds. They fade out the same way after release or once the
 * pointer leaves the grid. col1 and row1 are the centre strips. The side strips fade in as the
 * pointer moves off the centre of its cell.
 */
using UnityEngine;

public class RowColumnAssistant : MonoBehaviour {
	
	public Match3 mainState;
	public VertexColour2 col1, col2, col3;
	public VertexColour2 row1, row2, row3;
	
	public bool showRow;
	public bool showCol = true;

	Color color;
	
	float mouseDown;
	float mouseUp;
	float mouseUp2;
	
	float lambda = 0.5f;
	float alpha;
	
	float alpha2;
	float alpha3;
	
	bool isOutside;
	
	// Use this for initialization
	void Start () {
		// The tint set in the editor is kept so that every frame only its alpha is scaled.
		color = col1.tint;
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown(0))
				mouseDown = Time.time;
		if (Input.GetMouseButtonUp(0)) {
			float delta = 0;
			// For a release before the fade-in finished, mouseUp is moved back so the fade-out
			// starts at the alpha already reached. Example with lambda 0.5 and a hold of 0.2s:
			// delta is 0.3, fade-out f is 0.6 and alpha is about 0.345, which equals the fade-in
			// alpha at f 0.4.
			if (Time.time - mouseDown < lambda)
				delta = lambda - (Time.time - mouseDown);
				mouseUp = Time.time - delta;
			
		}
		
		// for columns
		
		Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Match3.Int2 idx = mainState.WorldToIndex(mousePos);
		// An unclamped copy used below to tell whether the pointer has left the grid.
		Match3.Int2 idx0 = new Match3.Int2(idx.x, idx.y);
		
		idx.x = Mathf.Clamp (idx.x, 0, 8);
			idx.y = Mathf.Clamp (idx.y, 0, 8);
		
		// Row 4 is forced so the column strip is centred vertically on the middle row, while the
		// clamped x picks column 0–8.
		idx.y = 4;
		Vector3 posA = mainState.IndexToWorld(idx);
		posA.z = -0.35f;
		col1.transform.parent.position = posA;
		
		float difXX = mousePos.x - posA.x; // + means anchor is lagging behind mouse; - means anchor is leading

		if ( Input.GetMouseButton(0) ) {
			
			// More than one cell beyond the grid counts as outside. The fade-out is timed from
			// mouseUp2, and coming back in restarts the fade-in from mouseDown.
			if (idx0.x < -1 || idx0.x > 9 || idx0.y < -1 || idx0.y > 9) {
				if (!isOutside) {
					isOutside = true;
					mouseUp2 = Time.time;
				}
				float f = Mathf.Clamp01( (Time.time - mouseUp2) / lambda );
				alpha = ( 1 + Mathf.Cos(f * Mathf.PI) ) / 2;
			} else {
				if (isOutside) {
					isOutside = false;
					mouseDown = Time.time;
				}
				float f = Mathf.Clamp01( (Time.time - mouseDown) / lambda );
				alpha = ( 1 - Mathf.Cos(f * Mathf.PI) ) / 2;
			}
		} else {
			float f = Mathf.Clamp01( (Time.time - mouseUp) / lambda );
			alpha = ( 1 + Mathf.Cos(f * Mathf.PI) ) / 2;
		}
		
		if (showCol) {
			// col2 fades in as the pointer moves right of the column centre and is full at an
			// offset of 1/7 world unit or more. col3 does the same to the left. Each is held at
			// zero in column 0 or column 8 respectively.
			if (idx.x > 0)
				alpha2 = Mathf.Clamp01(difXX * 7) * alpha;
			else
				alpha2 = 0;
			if (idx.x < 8)
				alpha3 = Mathf.Clamp01(-difXX * 7) * alpha;
			else
				alpha3 = 0;
		
			col1.tint = new Color (color.r, color.g, color.b, color.a * alpha);
			col1.UpdateVertexColours();
		
			col2.tint = new Color (color.r, color.g, color.b, color.a * alpha2);
			col2.UpdateVertexColours();
		
			col3.tint = new Color (color.r, color.g, color.b, color.a * alpha3);
			col3.UpdateVertexColours();
		} else {
			col1.tint = new Color (color.r, color.g, color.b, 0);
			col1.UpdateVertexColours();
		
			col2.tint = new Color (color.r, color.g, color.b, 0);
			col2.UpdateVertexColours();
		
			col3.tint = new Color (color.r, color.g, color.b, 0);
			col3.UpdateVertexColours();		
		}
		
		// for rows...
		if (showRow) {
			// The fade is recomputed from the same shared fields. Because the column block already
			// flipped isOutside this frame, the result matches the alpha found above.
			idx = mainState.WorldToIndex(mousePos);
			idx.x = Mathf.Clamp (idx.x, 0, 8);
			idx.y = Mathf.Clamp (idx.y, 0, 8);
		
			idx.x = 4;
			posA = mainState.IndexToWorld(idx);
			posA.z = -0.35f;	
			row1.transform.parent.position = posA;
		
			float difYY = mousePos.y - posA.y;
		
			if ( Input.GetMouseButton(0) ) {
				if (idx0.x < -1 || idx0.x > 9 || idx0.y < -1 || idx0.y > 9) {
					if (!isOutside) {
						isOutside = true;
						mouseUp2 = Time.time;
					}
					float f = Mathf.Clamp01( (Time.time - mouseUp2) / lambda );

					alpha = ( 1 + Mathf.Cos(f * Mathf.PI) ) / 2;
				} else {
					if (isOutside) {
						isOutside = false;
						mouseDown = Time.time;
					}
					
					float f = Mathf.Clamp01( (Time.time - mouseDown) / lambda );
					alpha = ( 1 - Mathf.Cos(f * Mathf.PI) ) / 2;
				}
			} else {
				float f = Mathf.Clamp01( (Time.time - mouseUp) / lambda );
				alpha = ( 1 + Mathf.Cos(f * Mathf.PI) ) / 2;
			}
			
			// The sign is flipped: row2 shows when the pointer is below the row centre and row3
			// when it is above.
			if (idx.y > 0)
				alpha2 = Mathf.Clamp01(-difYY * 7) * alpha;
			else 
				alpha2 = 0;
			if (idx.y < 8)
				alpha3 = Mathf.Clamp01(difYY * 7) * alpha;
			else 
				alpha3 = 0;
		
			row1.tint = new Color (color.r, color.g, color.b, color.a * alpha);
			row1.UpdateVertexColours();
		
			row2.tint = new Color (color.r, color.g, color.b, color.a * alpha2);
			row2.UpdateVertexColours();
		
			row3.tint = new Color (color.r, color.g, color.b, color.a * alpha3);
			row3.UpdateVertexColours();
		} else {
			row1.tint = new Color (color.r, color.g, color.b, 0);
			row1.UpdateVertexColours();
		
			row2.tint = new Color (color.r, color.g, color.b, 0);
			row2.UpdateVertexColours();
		
			row3.tint = new Color (color.r, color.g, color.b, 0);
			row3.UpdateVertexColours();		
		}
	}
}
