/*
 * Part ties a name and kind to a box, and Obj groups parts under one pivot; all fields are
 * readonly and set by the constructors.
 */
namespace NewShip.Core
{
    public sealed class Part
    {
        public readonly string Name;
        public readonly PartKind Kind;
        public readonly Box3 Box;
        public Part(string name, PartKind kind, Box3 box) { Name = name; Kind = kind; Box = box; }
    }

    public sealed class Obj
    {
        public readonly Vec3 Pivot;
        public readonly Part[] Parts;
        public Obj(Vec3 pivot, Part[] parts) { Pivot = pivot; Parts = parts; }
    }
}
