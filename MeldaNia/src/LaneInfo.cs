using System;
using System.Diagnostics.CodeAnalysis;
using MeldaNia;
using MeldaNia.COM;

namespace MeldaNia
{
    /// <summary>Contains information about a lane.</summary>
    public class LaneInfo
    {
        /// <summary>Defines direction of lane.</summary>
        [Flags]
        public enum Direction
        {
            /// <summary>
            /// Bits combine: STRAIGHT | RIGHT is 10, a lane allowing straight and right. Values
            /// must match the bits the native side reports.
            /// </summary>
            DIRECTION_UNDEFINED = 0,
            DIRECTION_SLIGHTLY_RIGHT = 1,
            DIRECTION_RIGHT = 2,
            DIRECTION_SHARP_RIGHT = 4,
            DIRECTION_STRAIGHT = 8,
            DIRECTION_U_TURN_LEFT = 16,
            DIRECTION_SHARP_LEFT = 32,
            DIRECTION_LEFT = 64,
            DIRECTION_SLIGHTLY_LEFT = 128,
            DIRECTION_U_TURN_RIGHT = 256
        }
        /// <summary>Reference to the platform lane implementation.</summary>
        private ILaneInfo laneInfo;

        /// <summary>Constructor.</summary>
        /// <param name="laneInfo">Platform implementation.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Is only used internally.")]
        internal LaneInfo(ILaneInfo laneInfo)
        {
            // Every property dereferences laneInfo, so internal callers must pass a non-null
            // instance.
            this.laneInfo = laneInfo;
        }

        /// <summary>Get all possible directions.</summary>
        /// <value>Possible directions</value>
        public Direction Directions
        {
            // The native value is cast without checking, so unnamed bits still show up in the
            // result.
            get { return (Direction)(int)laneInfo.getDirections(); }
        }

        /// <summary>Check if this lane is on the calculated route.</summary>
        public bool IsOnRoute
        {
            get { return laneInfo.isOnRoute(); }
        }
    }
}
