namespace NewShip.Core
{
    // Suits hang 0.18 apart along the rack's forward direction.
    // Capacity depends on the hull.
    public static class SuitRack
    {
        /// <summary>
        /// A null hull and the stock hull both use the stock rack offset.
        /// </summary>
        public static Vec3 Origin(HullSpec hull)
            => hull != null && hull.Id != HullId.Vanilla ? hull.SuitRackStart : Vanilla.SuitRackOffset;

        /// <summary>
        /// Suit i sits 0.18·i along forward; i = 3 gives 0.54 when forward has unit length.
        /// </summary>
        public static Vec3 Offset(HullSpec hull, Vec3 forward, int i)
            => Origin(hull) + forward * (Vanilla.SuitSpacing * i);

        public static int Capacity(HullSpec hull)
            => hull != null && hull.Id != HullId.Vanilla ? hull.SuitCapacity : int.MaxValue;
    }
}
