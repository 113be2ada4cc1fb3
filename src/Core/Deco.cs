/*
 * Mutable data holder for one decoration whose ToString returns its Name.
 */
namespace NewShip.Core;

public sealed class Deco
{
	public string Name;
	public DecoKind Kind;
	public Vec3[] Pts;
	public float Sag;
	public float Size;
	public Vec3 Out;
	public bool Outside;
	public override string ToString() => Name;
}
