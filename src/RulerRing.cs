/*
 * Builds one dynamic mesh, a ring band plus NumTickers upright quads, which PositiveImage and
 * NegativeImage share, and rewrites the ticker heights every frame. Tickers that point close to
 * the Ruler's BumpDirection grow from MinTickerHeight toward MaxTickerHeight, scaled by
 * BumpSpeedScale. All tickers shift up or down according to how far the bump direction leans along
 * the ring's axis.
 */
using UnityEngine;

public class RulerRing : MonoBehaviour
{
	public Ruler Ruler;

	public MeshFilter PositiveImage;
	public MeshFilter NegativeImage;

	private Mesh _mesh;
	private int _numRingVertices;
	private int _numTickerVertices;
	private int _numRingTriangleVertices;
	private int _numTickerTriangleVertices;
	private Vector3 _bumpDirectionBiasVector;

	#region Events handling

	private void Awake()
	{
		Vector3 up = transform.up;
		up.x = Mathf.Abs(up.x);
		up.y = Mathf.Abs(up.y);
		up.z = Mathf.Abs(up.z);
		// Subtracts the absolute up components scaled by BumpAxialBias, damping the bump direction
		// along the ring's axis; e.g. up (0,1,0) with a bias of 0.5 gives (1,0.5,1).
		_bumpDirectionBiasVector = Vector3.one - up * Ruler.BumpAxialBias;

		CreateMesh();
	}

	private void OnDestroy()
	{
		DestroyMesh();
	}

	#endregion

	#region Mesh handling

	private void CreateMesh()
	{
		_mesh = new Mesh();
		// Marked dynamic because UpdateMesh rewrites the vertices every frame.
		_mesh.MarkDynamic();

		// Each ticker adds two ring vertices plus four ticker vertices, and six ring indices plus
		// six ticker indices; uv stays all zero.
		Vector3[] vertices = new Vector3[Ruler.NumTickers * 6];
		int[] triangles = new int[Ruler.NumTickers * 12];
		Vector2[] uv = new Vector2[Ruler.NumTickers * 6];

		// Setup vertex arrays

		_numRingVertices = Ruler.NumTickers * 2;
		_numTickerVertices = Ruler.NumTickers * 4;
		_numRingTriangleVertices = Ruler.NumTickers * 6;
		_numTickerTriangleVertices = Ruler.NumTickers * 6;

		// Setup ring vertices

		for (int i = 0; i < _numRingVertices; i += 2)
		{
			// The angle step is 2π/NumTickers because i advances by 2; e.g. NumTickers 4 gives 0,
			// π/2, π, 3π/2.
			float theta = (float) i / _numRingVertices * Mathf.PI * 2.0f;
			float x = Mathf.Cos(theta) * Ruler.RingRadius;
			float z = Mathf.Sin(theta) * Ruler.RingRadius;

			vertices[i] = new Vector3(x, Ruler.RingThickness / 2.0f, z);
			vertices[i + 1] = new Vector3(x, -Ruler.RingThickness / 2.0f, z);
		}

		// Setup ring triangles

		for (int i = 0; i < _numRingTriangleVertices; i += 6)
		{
			int tid = i / 6;
			int vid = tid * 2;

			int ti = vid;
			int bi = vid + 1;
			// The modulo joins the last vertex pair back to the first, closing the band.
			int tj = (vid + 2) % _numRingVertices;
			int bj = (vid + 3) % _numRingVertices;

			triangles[i] = ti;
			triangles[i + 1] = bi;
			triangles[i + 2] = tj;
			triangles[i + 3] = tj;
			triangles[i + 4] = bi;
			triangles[i + 5] = bj;
		}

		// Setup ticker vertices

		for (int i = 0; i < _numTickerVertices; i += 4)
		{
			float theta = (float) i / _numTickerVertices * Mathf.PI * 2.0f;
			float x = Mathf.Cos(theta) * (Ruler.RingRadius - 0.01f);
			float z = Mathf.Sin(theta) * (Ruler.RingRadius - 0.01f);
			// The tangent (sin θ, −cos θ) is perpendicular to the radius and spreads the quad's
			// width along the ring.
			float tx = Mathf.Cos(theta - Mathf.PI / 2.0f);
			float tz = Mathf.Sin(theta - Mathf.PI / 2.0f);

			vertices[_numRingVertices + i] = new Vector3(x - tx * Ruler.TickerWidth / 2.0f, Ruler.MinTickerHeight / 2.0f, z - tz * Ruler.TickerWidth / 2.0f);
			vertices[_numRingVertices + i + 1] = new Vector3(x + tx * Ruler.TickerWidth / 2.0f, Ruler.MinTickerHeight / 2.0f, z + tz * Ruler.TickerWidth / 2.0f);
			vertices[_numRingVertices + i + 2] = new Vector3(x - tx * Ruler.TickerWidth / 2.0f, -Ruler.MinTickerHeight / 2.0f, z - tz * Ruler.TickerWidth / 2.0f);
			vertices[_numRingVertices + i + 3] = new Vector3(x + tx * Ruler.TickerWidth / 2.0f, -Ruler.MinTickerHeight / 2.0f, z + tz * Ruler.TickerWidth / 2.0f);
		}

		// Setup ticker triangles

		for (int i = 0; i < _numTickerTriangleVertices; i += 6)
		{
			int tid = i / 6;
			int vid = _numRingVertices + tid * 4;

			int ti = vid;
			int tj = vid + 1;
			int bi = vid + 2;
			int bj = vid + 3;

			triangles[_numRingTriangleVertices + i] = ti;
			triangles[_numRingTriangleVertices + i + 1] = tj;
			triangles[_numRingTriangleVertices + i + 2] = bi;
			triangles[_numRingTriangleVertices + i + 3] = bi;
			triangles[_numRingTriangleVertices + i + 4] = tj;
			triangles[_numRingTriangleVertices + i + 5] = bj;
		}

		// Add vertices, triangles, and uv coordinates to the mesh

		_mesh.vertices = vertices;
		_mesh.triangles = triangles;
		_mesh.uv = uv;
		_mesh.RecalculateBounds();
		_mesh.RecalculateNormals();
		_mesh.OptimizeIndexBuffers();

		// Both images share this one mesh, so each frame's edits show in both.
		PositiveImage.sharedMesh = _mesh;
		NegativeImage.sharedMesh = _mesh;
	}

	private void DestroyMesh()
	{
		Destroy(_mesh);
	}

	private void Update()
	{
		UpdateMesh();
	}

	private void UpdateMesh()
	{
		// Mesh.vertices returns a copy, which is edited and then assigned back.
		Vector3[] currentVertices = _mesh.vertices;
		Vector3 bumpDirectionWeighted = Vector3.Scale(Ruler.BumpDirection, _bumpDirectionBiasVector).normalized;
		float bumpDirectionPolarity = Vector3.Dot(bumpDirectionWeighted, transform.up);
		// Polarity is the weighted bump's component along up times BumpPolarityBias, clamped to
		// ±1.
		float bumpPolarity = Mathf.Clamp(bumpDirectionPolarity * Ruler.BumpPolarityBias, -1.0f, 1.0f);

		for (int i = 0; i < Ruler.NumTickers; i++)
		{
			int vid = _numRingVertices + i * 4;

			// Find vector to the ticker

			float tickerTheta = (float) i / Ruler.NumTickers * 360.0f;
			Vector3 tickerVector = Quaternion.AngleAxis(-tickerTheta, transform.up) * transform.right;
			// Tickers whose direction equals its VectorUtils.GetIntegerCopy result keep their
			// current heights.
			if (tickerVector == VectorUtils.GetIntegerCopy(tickerVector))
				continue;
			float tickerAngle = Vector3.Angle(tickerVector, bumpDirectionWeighted);
			float h = EvaluateTickerHeight(tickerAngle) / 2.0f;

			// Top at h(1+p) and bottom at h(−1+p): the height stays 2h while the centre shifts by
			// h·p; e.g. h 1 and p 0.5 give 1.5 and −0.5.
			currentVertices[vid].y = h * (1.0f + bumpPolarity);
			currentVertices[vid + 1].y = h * (1.0f + bumpPolarity);
			currentVertices[vid + 2].y = h * (-1.0f + bumpPolarity);
			currentVertices[vid + 3].y = h * (-1.0f + bumpPolarity);
		}

		_mesh.vertices = currentVertices;
		_mesh.RecalculateBounds();
		_mesh.RecalculateNormals();
		_mesh.OptimizeIndexBuffers();
	}

	private float EvaluateTickerHeight(float theta)
	{
		float hn = QuadraticWindow(theta, Ruler.BumpWidth);
		// With quadratic window w, the height is Min + w·BumpSpeedScale·(Max−Min), so a fast bump
		// can exceed MaxTickerHeight.
		return (Ruler.MinTickerHeight + hn * Ruler.BumpSpeedScale * (Ruler.MaxTickerHeight - Ruler.MinTickerHeight));
	}

	private float LinearWindow(float x, float a)
	{
		// Gives 1 at x = 0, falling linearly to 0 for x ≥ a; e.g. a 60 and x 30 give 0.5, which
		// QuadraticWindow squares to 0.25.
		return 1.0f - Mathf.Clamp01(x / a);
	}

	private float QuadraticWindow(float x, float a)
	{
		float wl = LinearWindow(x, a);
		return wl * wl;
	}

	private float CubicWindow(float x, float a)
	{
		float wl = LinearWindow(x, a);
		return wl * wl * wl;
	}

	private float QuarticWindow(float x, float a)
	{
		float wl = LinearWindow(x, a);
		return wl * wl * wl * wl;
	}

	private float HanningWindow(float x, float a)
	{
		// Cosine taper: 1 at x = 0, 0.5 at x = a/2, and 0 from x = a onward.
		return 0.5f * (1.0f + Mathf.Cos(Mathf.PI * Mathf.Clamp01(x / a)));
	}

	#endregion
}
