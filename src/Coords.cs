/*
 * The corners of a packed-image quad, as indices into its four vertices and uvs: the order of
 * PackedImage.GetVertices (top left, bottom left, top right, bottom right) that MeshTable's
 * triangles {0,1,2, 3,2,1} are built on.
 */
public enum Coords {
	TopLeft = 0,
	BottomLeft = 1,
	TopRight = 2,
	BottomRight = 3
}
