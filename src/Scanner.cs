using UnityEngine;

namespace ResourceScanner
{
    /// <summary>
    /// None comes first, so it is default(Kind).
    /// Only Deposit targets can be opened in the X-ray window.
    /// </summary>
    public enum Kind { None, Tree, Log, Stump, Rock, Deposit, Nest }

    /// <summary>
    /// One scan result; HealthHud keeps the last one it showed.
    /// </summary>
    public class Target
    {
        public Kind Kind;
        /// <summary>
        /// HealthHud.LogTarget casts this to Component.
        /// </summary>
        public Object Key;      // the thing being shown
        public float Health;    // hit points left
        public float Max;       // hit points at full
        public int Area = -1;   // the piece aimed at, -1 when there is none

        // Minerals and log tiers: how many are in the stack now, and how many were there at full. -1 when
        // the object isn't a stack at all.
        public int Left = -1;
        /// <summary>
        /// HealthHud shows a count only when this is above 1, and logs one when it is above 0.
        /// </summary>
        public int Total = -1;
    }
}
