using System.Collections.Generic;
using System.Linq;

namespace NewShip.Core
{
    // Finds a place for one moved bed/table/desk/pump/chair/shelf to stand.
    public static class Fit
    {
        public const float Step = 0.5f;
        public const float WallMargin = 0.45f;

        // Grid candidates inside the room XZ, at the given floor Y, nearest first.
        public static List<Vec3> Candidates(Box3 room, Vec3 from, float floorY = 0f)
        {
            var list = new List<Vec3>();
            var mn = room.Min; var mx = room.Max;
            // The 1e-3 slack keeps the last row despite float drift from repeated adds. For X from
            // 0 to 2 this gives 0.45, 0.95 and 1.45. A room narrower than 0.9 gives an empty list.
            for (float x = mn.X + WallMargin; x <= mx.X - WallMargin + 1e-3f; x += Step)
                for (float z = mn.Z + WallMargin; z <= mx.Z - WallMargin + 1e-3f; z += Step)
                    list.Add(new Vec3(x, floorY, z));
            // Distance uses X and Z only, so candidate height never changes the order.
            return list.OrderBy(p => Sq(p.X - from.X) + Sq(p.Z - from.Z)).ToList();
        }

        // Does a box with this half-extent fit entirely inside the room?
        public static bool InsideRoom(Box3 room, Vec3 c, Vec3 h)
            => c.X - h.X >= room.Min.X - 0.05f && c.X + h.X <= room.Max.X + 0.05f
            && c.Z - h.Z >= room.Min.Z - 0.05f && c.Z + h.Z <= room.Max.Z + 0.05f
            && c.Y >= room.Min.Y && c.Y <= room.Max.Y;

        static float Sq(float v) => v * v;
    }
}
