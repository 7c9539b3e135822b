using UnityEngine;

namespace Jalvirel
{
    /// <summary>
    /// Used by Jalvirel InputModule in Vive games
    /// </summary>
    class ParabolicLaser : Laser
    {
        /// <summary>
        /// How much, relative to the length of our ray, is the tangent for starting point Slope (steepness in Y for one unit along X)
        /// </summary>
        public float startTangentSteepness = 1f;
        /// <summary>
        /// How many segments does this parabolic laser have
        /// </summary>
        public int parabolaSegments = 30;

        public override void Setup()
        {
            base.Setup(true, parabolaSegments);
        }

        public override void Setup(bool startsActive)
        {
            base.Setup(startsActive, parabolaSegments);
        }

        public override void Setup(bool startsActive, int numSegments)
        {
            // Zero or negative segment counts fall back to parabolaSegments, so the line always
            // has at least one segment.
            base.Setup(startsActive, numSegments > 0 ? numSegments : parabolaSegments);
        }

        protected override void Start()
        {
            Setup();
        }

        /// <summary>
        /// The main way of using this class to show a pointer is between these two points
        /// </summary>
        /// <param name="startPosition">The start position for the pointer</param>
        /// <param name="endPosition">The end point for the pointer</param>
        public void ShowFor(Vector3 startPosition, Vector3 endPosition)
        {
            //This is just for shifting the y. This is quite a crude implementation, but works good enough for us.
            float y3 = startPosition.y + (endPosition.y - startPosition.y) * 0.1f + startTangentSteepness;

            //Lerp between the start and end points over our segments and at each step generate our parabolic y
            for (int i = 0; i < linePoints.Length; i++)
            {
                // Runs 0 to 1 inclusive across the points; with 30 points the step is 1/29. A
                // single point would divide by zero.
                float xFrac = (float)i / (linePoints.Length - 1);
                // The third fitting point sits at 10% of the way along, with y3 lifted by
                // startTangentSteepness to bow the curve upward.
                float curY = CalcYOnParabola(xFrac, startPosition.y, endPosition.y, 0.1f, y3);

                //Generate our linePoints locations
                Vector3 segLinePos = Vector3.Lerp(startPosition, endPosition, xFrac);
                // Only Y follows the parabola; X and Z stay on the straight line between the two
                // ends.
                segLinePos.y = curY;

                linePoints[i] = segLinePos;
            }

            //Update the real line
            line.SetPositions(linePoints);
        }

        /// <summary>
        /// Calculates the Y value on the parabola for the specified X
        /// Assumes we're using (0; 0) and (1; ?) as our fixed points with a x3 for fitting a parabola
        /// </summary>
        /// <param name="atXFraction">At which X fraction do we want to get the result of the parabola</param>
        /// <param name="y1">The Y value for the (0; y1) point</param>
        /// <param name="y2">The Y value for the (1; y2) point</param>
        /// <param name="x3Frac">X fraction of the third user-added point</param>
        /// <param name="y3">The Y value of the third user-added point</param>
        /// <returns>The Y value on the parabolic curve at the specified X</returns>
        public static float CalcYOnParabola(float atXFraction, float y1, float y2, float x3Frac, float y3)
        {
            //Bunch of precalculation, to make it as fast as possible
            float invDenominator = (x3Frac * (1f - x3Frac));
            // Coefficients of y = a*x^2 + b*x + c through (0,y1), (1,y2) and (x3Frac,y3). With
            // y1=0, y2=0, x3Frac=0.5, y3=1: a=-4, b=4, c=0, peak 1 at x=0.5.
            float a = (((x3Frac * (y2 - y1)) + (1f * (y1 - y3))) / invDenominator);
            float b = (((x3Frac * x3Frac * (y1 - y2)) + (y3 - y1)) / invDenominator);
            // Reduces to y1, so the curve passes through (0, y1). x3Frac of 0 or 1 makes the
            // denominator zero.
            float c = (1f * x3Frac * (1f - x3Frac) * y1) / invDenominator;

            float yCoord = (a * atXFraction * atXFraction) + (b * atXFraction) + c;
            return yCoord;
        }
    }
}
