/*
 * Models one column on the board as cells plus a tilt: it reports which cells it occupies, which
 * cells its shadow covers for a sun step, which cells block a robot, and the rotation used to draw
 * it. A column that fell into the void occupies and shades nothing.
 */
using UnityEngine;
namespace Umbra
{
    public struct UmbraToppleColumn
    {
        public Vector2Int origin; public int length; public Vector2Int direction;
        public int supportStep; public int supportHeight; public float contactAngle; public int chainOrder;
        public bool restsOnFallenColumn;
        public bool Standing { get { return direction == Vector2Int.zero; } }
        public bool Leaning { get { return supportStep > 0; } }
        public bool SlightTilt { get { return supportStep == 1; } }
        public bool UprightShadow { get { return Standing || SlightTilt; } }
        /// <summary>
        /// Only a three-segment column resting beyond its first neighbour leaves a gap underneath,
        /// so BlocksRobot then blocks just the origin and support cells.
        /// </summary>
        public bool HasPassage { get { return length == 3 && Leaning && !SlightTilt; } }
        public bool fellIntoVoid;
        public Vector2Int SupportCell { get { return origin + direction*supportStep; } }
        public Vector2Int Segment(int index) { return SlightTilt ? origin : origin + direction*index; }
        /// <summary>
        /// Standing and leaning columns cast shadows that lengthen with each segment; a column
        /// lying flat shades one step.
        /// </summary>
        public int ShadowOffset(int index) { return Standing || Leaning ? index+1 : 1; }
        public float ShadowStart(int index, Vector2 sun)
        {
            if(!HasPassage||index==0)return 0;
            float stretch=Mathf.Abs(Vector2.Dot(direction,sun.normalized));
            // Sun along the column keeps the start at 0; sun across it gives segment 2 a start of
            // 3, so only its farthest step is shaded and the cells under the passage stay lit.
            return ShadowOffset(index)*(1-Mathf.Clamp01(stretch));
        }
        public bool Occupies(Vector2Int cell) { if(fellIntoVoid)return false; for(int i=0;i<length;i++)if(Segment(i)==cell)return true; return false; }
        /// <summary>
        /// When the start rounds to 0, each segment also shades its own cell.
        /// </summary>
        public bool Shades(Vector2Int cell, Vector2Int sun) { if(fellIntoVoid)return false; for(int i=0;i<length;i++)for(int step=Mathf.RoundToInt(ShadowStart(i,sun));step<=ShadowOffset(i);step++)if(Segment(i)-sun*step==cell)return true; return false; }
        public bool BlocksRobot(Vector2Int cell) { return Occupies(cell) && (!HasPassage || cell == origin || cell == Segment(supportStep)); }
        public Quaternion Rotation()
        {
            if(Standing)return Quaternion.identity;
            Vector3 far=new Vector3(direction.x,0,direction.y);
            return Quaternion.AngleAxis(Leaning?contactAngle:90,Vector3.Cross(Vector3.up,far));
        }
    }
}
