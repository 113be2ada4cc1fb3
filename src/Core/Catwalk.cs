/*
 * Builds catwalk geometry as lists of boxes (CatwalkPart) from a per-hull CatwalkSpec, with Z as
 * height. For picks a spec. Fixed emits the porch deck, the wing, chamfer and arm slabs, and the
 * rails for both sides. StairSteps probes a ground callback to choose a tread count, which Stair
 * then turns into treads, a pitched ramp, stringers, rails and posts. WalkLine samples a U-shaped
 * walking path. Side -1 is T and +1 is F, and unsigned Y distances are mirrored by multiplying by
 * side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewShip.Core;

/// <summary>
/// Box given by its center and full edge lengths, turned by Pitch degrees about the Y axis; as
/// Corners shows, a positive Pitch lowers the +X end.
/// </summary>
public readonly struct CatwalkPart
{
	public readonly string Name;
	public readonly CatwalkKind Kind;
	public readonly Vec3 Center;
	public readonly Vec3 Size;
	public readonly float Pitch;
	public readonly bool Round;

	public CatwalkPart(string name, CatwalkKind kind, Vec3 center, Vec3 size, float pitch = 0f, bool round = false)
	{
		Name = name;
		Kind = kind;
		Center = center;
		Size = size;
		Pitch = pitch;
		Round = round;
	}

	/// <summary>
	/// Abs lets the corners come in either order, which Deck relies on when it mirrors Y: side -1
	/// with y 2.4 and 5.12 gives center -3.76 and size 2.72.
	/// </summary>
	public static CatwalkPart FromMinMax(string name, CatwalkKind kind,
		float x0, float y0, float z0, float x1, float y1, float z1, bool round = false) =>
		new(name, kind,
			new Vec3((x0 + x1) / 2, (y0 + y1) / 2, (z0 + z1) / 2),
			new Vec3(Math.Abs(x1 - x0), Math.Abs(y1 - y0), Math.Abs(z1 - z0)),
			0f, round);

	public Vec3[] Corners()
	{
		var c = new Vec3[8];
		// Each local corner offset is rotated in the X-Z plane; Y is left unchanged.
		var a = Pitch * Math.PI / 180;
		float ca = (float)Math.Cos(a), sa = (float)Math.Sin(a);
		int k = 0;
		// Corner index sums 4 for +X, 2 for +Y and 1 for +Z, so index 0 is the all-minus corner.
		for (int dx = -1; dx <= 1; dx += 2)
		for (int dy = -1; dy <= 1; dy += 2)
		for (int dz = -1; dz <= 1; dz += 2)
		{
			float lx = dx * Size.X / 2, ly = dy * Size.Y / 2, lz = dz * Size.Z / 2;
			c[k++] = new Vec3(Center.X + lx * ca + lz * sa, Center.Y + ly, Center.Z - lx * sa + lz * ca);
		}
		return c;
	}

	/// <summary>
	/// Axis-aligned box around the pitched corners, recomputed on every access; with Pitch 0 it
	/// equals the part itself.
	/// </summary>
	public Box3 Bounds
	{
		get
		{
			var c = Corners();
			float x0 = float.MaxValue, y0 = x0, z0 = x0, x1 = float.MinValue, y1 = x1, z1 = x1;
			foreach (var v in c)
			{
				x0 = Math.Min(x0, v.X); y0 = Math.Min(y0, v.Y); z0 = Math.Min(z0, v.Z);
				x1 = Math.Max(x1, v.X); y1 = Math.Max(y1, v.Y); z1 = Math.Max(z1, v.Z);
			}
			return Box3.FromMinMax(new Vec3(x0, y0, z0), new Vec3(x1, y1, z1));
		}
	}

	/// <summary>
	/// The top face sits Size.Z/2 along the tilted normal, so its height above the center is
	/// Size.Z/2/cos(Pitch), and it falls by tan(Pitch) per unit of x; with Pitch 0 this is Center.Z
	/// + Size.Z/2. The result is not clamped to the part's X extent.
	/// </summary>
	public float TopAt(float x) => Center.Z + Size.Z / 2 / (float)Math.Cos(Pitch * Math.PI / 180) - (x - Center.X) * (float)Math.Tan(Pitch * Math.PI / 180);
}

public sealed class CatwalkSpec
{
	public float BackX          = -11f;
	public float RearX;
	public float Width          = 1.3f;
	public float DeckIn;
	public float StairIn;
	/// <summary>
	/// Each notch is an X range where the arm's inner edge is zIn instead of DeckIn; Fixed walks
	/// them in list order, advancing one cursor, so they must be in ascending X and must not
	/// overlap.
	/// </summary>
	public List<(float x0, float x1, float zIn)> Notches = new();

	public float ChamferY0;
	public float ChamferX1;

	public bool DrawPorchDeck;

	public string[] HidePorchMeshes = { };
	public string[] PorchCollidersOff = { "COL_porch_rail_T", "COL_porch_rail_F", "COL_porch_back_T", "COL_porch_back_F" };

	/// <summary>
	/// A zero ChamferX1 means there is no chamfer, and so does a ChamferX1 at or behind RearX.
	/// </summary>
	public bool HasChamfer => ChamferX1 != 0 && ChamferX1 > RearX;
	public float Outer => DeckIn + Width;
	/// <summary>
	/// Any non-negative side, including 0, selects EndF.
	/// </summary>
	public float End(int side) => side < 0 ? EndT : EndF;
	public float EndT = -6.3f, EndF = -0.5f;
}

public static class Catwalk
{
	public const float DeckTop  = -0.07f;
	public const float DeckT    = 0.12f;
	public const float RailH    = 1.05f;
	public const float RailW    = 0.06f;
	public const float PostGap  = 1.10f;
	public const float Tube     = 0.05f;
	public const float BlockT   = 0.10f;
	public const float LadderGap= 0.60f;

	public const float PorchHalf= 2.4f;

	public const float Rise     = 0.20f;
	public const float Going    = 0.30f;
	public const float TreadT   = 0.05f;
	public const float StairRailH = 0.95f;

	public const float PlayerStep = 0.44f;
	public const float PlayerSlope= 48f;
	public const int   MaxSteps   = 28;

	public const float CruiserClearX = -6.3f;

	/// <summary>
	/// Serves as the ground tolerance in StairSteps and as the largest point spacing in WalkLine.
	/// </summary>
	public const float StepOff = 0.25f;

	/// <summary>
	/// Comes to about 33.7 degrees for a Rise of 0.20 over a Going of 0.30.
	/// </summary>
	public static float StairPitch => (float)(Math.Atan2(Rise, Going) * 180 / Math.PI);

	// ---------------- per-hull specs ----------------

	public static CatwalkSpec? For(HullId id) => id switch
	{
		HullId.BattleBus => new CatwalkSpec
		{
			RearX = -8.75f, DeckIn = 3.82f, Width = 1.5f, StairIn = 4.34f,
			Notches = { (-4.82f, -4.08f, 4.34f) },
			HidePorchMeshes = new[] { "Porch/Porch_Rails" },
		},
		HullId.Haulback => new CatwalkSpec
		{
			RearX = -8.9f, DeckIn = 3.82f, StairIn = 3.82f,
			HidePorchMeshes = new[] { "Porch/PorchDeck" },
			DrawPorchDeck = true,
		},
		HullId.Lantern => new CatwalkSpec
		{
			RearX = -8.88f, DeckIn = 4.30f, StairIn = 4.30f,
			ChamferY0 = 3.12f, ChamferX1 = -7.72f,
			HidePorchMeshes = new[] { "Porch/PorchDeck" },
			DrawPorchDeck = true,
		},
		HullId.Mule => new CatwalkSpec
		{
			RearX = -8.85f, DeckIn = 5.03f, StairIn = 5.03f,
			HidePorchMeshes = new[] { "Porch/PorchDeck" },
			DrawPorchDeck = true,
		},
		_ => null,
	};

	// ---------------- deck ----------------

	public static List<CatwalkPart> Fixed(CatwalkSpec s)
	{
		var parts = new List<CatwalkPart>();
		// Underside of every deck slab: -0.07 - 0.12 = -0.19.
		const float Bot = DeckTop - DeckT;
		float outer = s.Outer;

		if (s.DrawPorchDeck)
			parts.Add(CatwalkPart.FromMinMax("PorchDeck", CatwalkKind.Grate,
				s.BackX, -PorchHalf, Bot, s.RearX, PorchHalf, DeckTop));

		foreach (var side in new[] { -1, 1 })
		{
			string tag = side < 0 ? "T" : "F";
			float end = s.End(side);

			parts.Add(Deck("Wing" + tag, side, s.BackX, s.RearX, PorchHalf, outer, Bot, DeckTop));

			if (s.HasChamfer)
				for (int k = 0; k < 6; k++)
				{
					// Splits the band from ChamferY0 to DeckIn into six Y strips. Each strip
					// reaches from RearX to the diagonal between (RearX, ChamferY0) and
					// (ChamferX1, DeckIn), read at the strip's inner edge. For Lantern, strip 0
					// gets xa = -8.91 and is skipped, while strip 1 at ya ≈ 3.317 reaches to about
					// -8.717.
					float ya = s.ChamferY0 + (s.DeckIn - s.ChamferY0) * k / 6;
					float yb = s.ChamferY0 + (s.DeckIn - s.ChamferY0) * (k + 1) / 6;
					float xa = s.RearX + (s.ChamferX1 - s.RearX) * (ya - s.ChamferY0) / (s.DeckIn - s.ChamferY0) - 0.03f;
					if (xa > s.RearX + 0.02f)
						parts.Add(Deck($"Corner{tag}{k}", side, s.RearX, xa, ya, yb, Bot, DeckTop));
				}
			// Example for BattleBus on side F (end -0.5): an arm from -8.75 to -4.82 at 3.82, then
			// the notch from -4.82 to -4.08 at 4.34, then an arm from -4.08 to -0.5. On side T
			// (end -6.3) the notch lies past the end and is skipped.
			float xRear = s.RearX;
			foreach (var (x0, x1, zIn) in s.Notches)
			{
				if (x1 <= xRear || x0 >= end) continue;
				if (x0 > xRear)
					parts.Add(Deck($"Arm{tag}{parts.Count}", side, xRear, x0, s.DeckIn, outer, Bot, DeckTop));
				parts.Add(Deck($"Arm{tag}{parts.Count}", side, Math.Max(x0, xRear), Math.Min(x1, end), zIn, outer, Bot, DeckTop));
				xRear = Math.Min(x1, end);
			}
			if (end > xRear)
				parts.Add(Deck($"Arm{tag}{parts.Count}", side, xRear, end, s.DeckIn, outer, Bot, DeckTop));

			// The back rail runs at BackX from LadderGap out to outer, and the outer rail runs
			// along the full X length.
			Rail(parts, "RailBack" + tag, side, s.BackX, s.BackX + RailW, LadderGap, outer);
			Rail(parts, "RailOuter" + tag, side, s.BackX, end, outer - RailW, outer);
			// Closes the strip between the deck's inner edge and the stair's inner edge at the
			// end; of the four specs, only BattleBus (4.34 against 3.82) gets one.
			if (s.StairIn > s.DeckIn + 0.05f)
				Rail(parts, "RailEnd" + tag, side, end - RailW, end, s.DeckIn, s.StairIn);
		}
		return parts;
	}

	static CatwalkPart Deck(string name, int side, float xa, float xb, float ya, float yb, float za, float zb) =>
		CatwalkPart.FromMinMax(name, CatwalkKind.Deck, xa, side * ya, za, xb, side * yb, zb);

	static void Rail(List<CatwalkPart> parts, string name, int side, float xa, float xb, float ya, float yb)
	{
		const float Top = DeckTop + RailH;
		const float MidH = (DeckTop + Top) * 0.5f;
		// Orientation follows the longer span, and a tie goes along X.
		bool alongX = xb - xa >= yb - ya;
		float len = alongX ? xb - xa : yb - ya;
		float xMid = (xa + xb) * 0.5f;
		float yMid = side * (ya + yb) * 0.5f;

		// A rail along X gets a wall 0.10 thick centered on yMid; otherwise the wall spans Y and
		// occupies the last BlockT of X, ending at xb.
		parts.Add(alongX
			? CatwalkPart.FromMinMax(name + "_Wall", CatwalkKind.Block, xa, yMid - 0.05f, DeckTop, xb, yMid + 0.05f, Top)
			: CatwalkPart.FromMinMax(name + "_Wall", CatwalkKind.Block, xb - BlockT, side * ya, DeckTop, xb, side * yb, Top));

		foreach ((float h, string tag) in new[] { (Top - 0.025f, "Top"), (MidH, "Mid") })
			parts.Add(new CatwalkPart(name + "_" + tag, CatwalkKind.Metal, new Vec3(xMid, yMid, h),
				alongX ? new Vec3(len, Tube, Tube) : new Vec3(Tube, len, Tube), 0f, true));

		// There are nP+1 posts, inset 0.025 from each end; for example, len 4.45 gives nP = 5, so
		// 6 posts.
		int nP = Math.Max(1, (int)Math.Ceiling(len / PostGap));
		for (int pi = 0; pi <= nP; pi++)
		{
			float t = (float)pi / nP;
			float px = alongX ? xa + 0.025f + (xb - xa - 0.05f) * t : xMid;
			float py = alongX ? yMid : side * (ya + 0.025f + (yb - ya - 0.05f) * t);
			parts.Add(new CatwalkPart($"{name}_Post{pi}", CatwalkKind.Metal, new Vec3(px, py, MidH),
				new Vec3(Tube, Tube, RailH), 0f, true));
		}
	}

	// ---------------- stair ----------------

	/// <summary>steps the stair needs to meet the ground, or MaxSteps if it never does</summary>
	public static int StairSteps(CatwalkSpec s, int side, Func<float, float, float?> ground)
	{
		float end = s.End(side);
		float inner = side * (s.StairIn + BlockT),
			  mid = side * (s.StairIn + s.Outer) * 0.5f,
			  outer = side * (s.Outer - BlockT);

		for (int i = 0; i < MaxSteps; i++)
		{
			// Probes the center of tread i. With a constant ground value g = 1.0, step 3 gives
			// 0.33 and step 4 gives 0.13, so the result is 4.
			float xz = DeckTop - i * Rise, xc = end + (i + 0.5f) * Going;
			var hits = new[] { ground(xc, inner), ground(xc, mid), ground(xc, outer) };
			// A null sample at any of the three points means the step does not count.
			if (Lowest(hits) is { } lo && xz + lo <= StepOff) return i;
		}
		return MaxSteps;
	}

	/// <summary>Largest of the given values, or null unless every sample hit something.</summary>
	static float? Lowest(params float?[] v)
	{
		float? lo = null;
		foreach (var h in v) if (h != null) lo = lo == null ? h : Math.Max(lo.Value, h.Value);
		return v.All(h => h != null) ? lo : null;
	}

	public static float TreadTop(int i) => DeckTop - (i + 1) * Rise;

	public static List<CatwalkPart> Stair(CatwalkSpec s, int side, int n)
	{
		var parts = new List<CatwalkPart>();
		// A count of zero or less yields an empty list.
		if (n <= 0) return parts;
		string tag = side < 0 ? "T" : "F";
		float x0 = s.End(side);

		float yi = s.StairIn, yo = s.Outer, width = yo - yi, yc = side * (yi + yo) * 0.5f;

		for (int i = 0; i < n; i++)
		{
			float top = TreadTop(i);
			parts.Add(CatwalkPart.FromMinMax($"Tread{tag}{i}", CatwalkKind.Grate,
				x0 + i * Going, side * yi, top - TreadT, x0 + (i + 1) * Going, side * yo, top));
		}

		float pitch = StairPitch;
		double a = pitch * Math.PI / 180;
		float ca = (float)Math.Cos(a), sa = (float)Math.Sin(a);
		// Reference line that falls one Rise per Going; at x0 + 0.15 it is -0.27, the top of the
		// first tread.
		float Dip(float x) => -0.17f - (x - x0) * Rise / Going;
		// Gives the center of a slab pitched with the stair whose top face lies lift above Dip,
		// stepping down half its thickness along the tilted normal.
		Vec3 Down(float x, float lift, float thick) =>
			new(x - sa * thick * 0.5f, yc, Dip(x) + lift - ca * thick * 0.5f);

		// len is the sloped length; n = 4 gives run 1.2 and len ≈ 1.2/0.832 ≈ 1.44.
		float run = n * Going, len = run / ca, mid = x0 + run * 0.5f;

		// The ramp overhangs the tread run slightly at both ends, and its top lies BlockT above
		// Dip at its midpoint.
		float rampX0 = x0 - 0.02f, rampX1 = x0 + run + 0.52500004f;
		float rampMid = (rampX0 + rampX1) * 0.5f;
		float rampZ = Dip(rampMid) + BlockT;
		parts.Add(new CatwalkPart($"Ramp{tag}", CatwalkKind.Ramp,
			new(rampMid - sa * DeckT * 0.5f, yc, rampZ - ca * DeckT * 0.5f),
			new((rampX1 - rampX0) / ca, width, DeckT), pitch, false));

		// Rails sit 0.02 inside each Y edge of the stair. The stringer's top is 0.05 below Dip,
		// and the HandWall's top matches the handrail.
		foreach ((float y, string yt) in new[] { (side * (yi + 0.02f), "In"), (side * (yo - 0.02f), "Out") })
		{
			Vec3 st = Down(mid, -0.05f, 0.28f);
			parts.Add(new CatwalkPart("Stringer" + tag + yt, CatwalkKind.Metal, new(st.X, y, st.Z),
				new(len, 0.04f, 0.28f), pitch, false));
			Vec3 hr = Down(mid, StairRailH, Tube);
			parts.Add(new CatwalkPart("Handrail" + tag + yt, CatwalkKind.Metal, new(hr.X, y, hr.Z),
				new(len, Tube, Tube), pitch, true));
			Vec3 mr = Down(mid, StairRailH * 0.5f, Tube);
			parts.Add(new CatwalkPart("Midrail" + tag + yt, CatwalkKind.Metal, new(mr.X, y, mr.Z),
				new(len, Tube, Tube), pitch, true));
			Vec3 hw = Down(mid, StairRailH, StairRailH);
			parts.Add(new CatwalkPart("HandWall" + tag + yt, CatwalkKind.Block, new(hw.X, y, hw.Z),
				new(len, BlockT, StairRailH), pitch, false));

			// Posts stay vertical (pitch 0) and span from BlockT below Dip up to StairRailH above
			// it.
			int nP = Math.Max(1, (int)Math.Ceiling(run / PostGap));
			for (int p = 0; p <= nP; p++)
			{
				float px = x0 + 0.025f + (run - 0.05f) * p / nP;
				float bottom = Dip(px) - BlockT, top = Dip(px) + StairRailH;
				parts.Add(new CatwalkPart($"StairPost{tag}{yt}{p}", CatwalkKind.Metal,
					new(px, y, (bottom + top) * 0.5f), new(Tube, Tube, top - bottom), 0f, true));
			}
		}

		return parts;
	}

	public static List<(float x, float y)> WalkLine(CatwalkSpec s)
	{
		var pts = new List<(float, float)>();
		// Each segment includes both of its endpoints, so the corner points appear twice; for
		// example, a length of 1.0 gives 4 steps and 5 points.
		void Seg(float xa, float ya, float xb, float yb)
		{
			float len = (float)Math.Sqrt((xb - xa) * (xb - xa) + (yb - ya) * (yb - ya));
			int steps = Math.Max(1, (int)Math.Ceiling(len / StepOff));
			for (int i = 0; i <= steps; i++)
				pts.Add((xa + (xb - xa) * i / steps, ya + (yb - ya) * i / steps));
		}

		// The path follows the middle of the deck strip out from each end, and crosses at the X
		// midway between BackX and RearX.
		float mid = (s.DeckIn + s.Outer) * 0.5f, turnX = (s.BackX + s.RearX) * 0.5f;
		Seg(s.EndT - 0.05f, -mid, turnX, -mid);
		Seg(turnX, -mid, turnX, mid);
		Seg(turnX, mid, s.EndF - 0.05f, mid);

		return pts;
	}
}
