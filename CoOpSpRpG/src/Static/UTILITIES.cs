/*
 * Stateless 2D geometry helpers over XNA framework vectors, rectangles and matrices, plus obstacle
 * traces, movement targets for AI and float packing for replication. The trace methods first skip
 * obstacles outside a bounding circle around the trace, then run the exact segment, capsule or
 * entry-distance tests defined above them; the capsule test builds on the clamped projection of a
 * point onto a segment. ProjectLineOnRectangleBounds casts a ray against the four rectangle edges
 * through GetLineToSegmentIntersectionDistance and clamps the hit with ClampPositionToRectangle.
 * The transform overload of DeprojectIndexLocationOnRectangle chains into
 * DeprojectPointOnRectangle, which clamps before transforming. There are no fields, so nothing
 * carries between calls apart from the random offsets the AI fallbacks take from RANDOM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoOpSpRpG.Gameplay_Management;
using Microsoft.Xna.Framework;
using CoOpSpRpG.Structs;


namespace CoOpSpRpG.Static
{
    public static class UTILITIES
    {


        /// <summary>
        /// Brings an angle difference in radians back into [-π, π] by adding or subtracting one
        /// full turn, so 3π/2 becomes -π/2 and -3π/2 becomes π/2. Only one turn is applied, so the
        /// input must already lie within (-3π, 3π) for the result to land in range.
        /// </summary>
        public static float wrapRotationDelta(float delta)
        {
            if (delta > Math.PI)
            {
                delta = (- (MathHelper.TwoPi - Math.Abs(delta) ));
            }
            else if (delta < -Math.PI)
            {
                delta = (MathHelper.TwoPi - Math.Abs(delta));
            }
            return delta;
        }


        public static Vector2 SliceVector(Vector3 vector)
        {
            return new Vector2(vector.X, vector.Y);
        }


        /// <summary>
        /// Builds a square of side size around center; integer division rounds the half size down,
        /// so center (10,10) with size 5 gives X = 8, Y = 8, covering 8 to 12, while an even size
        /// leaves center on the second of the two middle pixels.
        /// </summary>
        public static Rectangle MakeRectangle(Point center, int size)
        {
            return new Rectangle(new Point(center.X - size / 2, center.Y - size / 2), new Point(size, size));
        }

        public static Rectangle MakeRectangle(Point center, float size)
        {
            // Rounds the side up first, so size 2.1 becomes a 3 by 3 square placed by the same
            // half-size rule as the int overload.
            int newsize = (int)Math.Ceiling(size);
            return new Rectangle(new Point(center.X - newsize / 2, center.Y - newsize / 2), new Point(newsize, newsize));
        }

        /// <summary>
        /// Same centring with separate width and height, each half rounded down.
        /// </summary>
        public static Rectangle MakeRectangle(Point center, Point size)
        {
            return new Rectangle(new Point(center.X - size.X / 2, center.Y - size.Y / 2), size);
        }

        /// <summary>
        /// Moves the rectangle in place without resizing it, using the same rounded-down half size
        /// as MakeRectangle, so re-centring a MakeRectangle result on its own centre leaves it
        /// unchanged.
        /// </summary>
        public static void SetRectangleCenter(ref Rectangle rect, Point center)
        {
            rect.X = center.X - rect.Width / 2;
            rect.Y = center.Y - rect.Height / 2;
        }

        /// <summary>
        /// Points the rectangle contains pass through with their fractions. Any other point is
        /// truncated to whole numbers and clamped to [Left, Right] and [Top, Bottom].
        /// Rectangle.Contains treats Right and Bottom as outside, yet the clamp allows them, so
        /// rect (0,0,10,10) turns (12.7, -3.2) into (10, 0), a point on the excluded edge.
        /// </summary>
        public static Vector2 ClampPositionToRectangle(Vector2 pos, ref Rectangle rect)
        {
            if (rect.Contains(pos))
            {
                return pos;
            }
            else
            {
                pos.X = MathHelper.Clamp((int)pos.X, rect.Left, rect.Right);
                pos.Y = MathHelper.Clamp((int)pos.Y, rect.Top, rect.Bottom);
                return pos;
            }
        }


        /// <summary>
        /// Gives 1 when the two circles touch or overlap and falls linearly to 0 as the gap between
        /// their edges grows to 200 units; Lerp from 0 to 1 returns its weight unchanged, so only
        /// the clamp shapes the curve. Example: centres 100 apart with radii 20 and 30 leave a gap
        /// of 50, giving 1 - 50/200 = 0.75.
        /// </summary>
        public static float GetAvoidanceStrength(ref Vector2 pos, float radius1, ref Vector2 obstacle, float radius2)
        {
            Vector2 diff = pos - obstacle;

            float distance = Math.Max(diff.Length() - radius2 - radius1, 0);
            if (distance == 0) { return 1f; }

            distance = MathHelper.Lerp(0f, 1f, 1f - MathHelper.Clamp(distance / 200f, 0f, 1f));

            return distance;
        }


        /// <summary>
        /// Returns the vector turned a quarter turn at the same length: (1,0) gives (0,-1) and
        /// (0,1) gives (1,0).
        /// </summary>
        public static Vector2 GetNormal(ref Vector2 v)
        {
            Vector2 n;
            n.X = v.Y;
            n.Y = -v.X;
            return n;
        }

        /// <summary>
        /// Manhattan distance, the sum of the axis differences: (1,2) and (4,-2) are 3 + 4 = 7
        /// apart.
        /// </summary>
        public static int TaxiDistance(ref Point p1, ref Point p2)
        {
            return Math.Abs(p1.X - p2.X) + Math.Abs(p1.Y - p2.Y);
        }
        public static float TaxiDistance(ref Vector2 p1, ref Vector2 p2)
        {
            return Math.Abs(p1.X - p2.X) + Math.Abs(p1.Y - p2.Y);
        }



        /// <summary>
        /// Finds how far along the line from lStart the circle is first entered. t is the centre
        /// projected onto the direction, the perpendicular distance decides hit or miss, and the
        /// half chord is taken off t. Example: lStart (0,0), lEnd (10,0), centre (5,3), radius 5
        /// give t = 5, distance 3, half chord 4, result 1. A miss returns positive infinity, which
        /// LineHitTrace tests for.
        /// </summary>
        public static float LineSegmentAndCircleIntersectionDistance(ref Vector2 lStart, ref Vector2 lEnd, ref Vector2 center, float radius)
        {
            Vector2 d = Vector2.Normalize(lEnd - lStart);  // direction vector of line segment

            Vector2 f = center - lStart;  // vector from start of line segment to center of sphere

            // A component-wise product followed by summing is the dot product of d and f, so t is
            // the signed length of the centre's projection on the line; it is not limited to the
            // segment and can be negative or exceed the segment length.
            f = d * f;

            float t = f.X + f.Y;

            Vector2 closestPoint = lStart + t * d;

            float distance = Vector2.Distance(center, closestPoint);

            if (distance < radius)
            {
                // line segment passes through the sphere

                float a = (float)Math.Sqrt(radius * radius - distance * distance);

                // Taking the half chord off the projection gives the nearer of the two crossing
                // points.
                return t - a;
            }
            else if (distance == radius)
            {
                // line segment is tangent to the sphere


                return distance;
            }
            else
            {
                // line segment does not intersect the sphere

                return float.PositiveInfinity;
            }

        }


        /// <summary>
        /// t is the point's projection as a fraction of the segment, 0 at lStart and 1 at lEnd, so
        /// the point passes when it lies in the band between the perpendiculars through both ends,
        /// however far from the segment. With (0,0) to (10,0), point (12,5) gives t = 1.2 and
        /// false. A zero-length segment has no band and returns false.
        /// </summary>
        public static bool PointIntersectsSegmentPlane(ref Vector2 point, ref Vector2 lStart, ref Vector2 lEnd)
        {
            float lineLengthSquared = Vector2.DistanceSquared(lStart, lEnd);

            if (lineLengthSquared == 0)
            {
                return false;
            }

            float t = Vector2.Dot(point - lStart, lEnd - lStart) / lineLengthSquared;

            return (t >= 0 && t <= 1);
        }


        /// <summary>
        /// Returns the vector from the nearest point of the segment to point, with t clamped to
        /// [0,1] so the ends are handled: for (0,0) to (10,0) and point (12,5), t clamps from 1.2
        /// to 1, the projection is (10,0) and the offset (2,5). The two methods below repeat the
        /// same projection steps.
        /// </summary>
        public static Vector2 PointOffsetFromLineSegmentDistance(ref Vector2 point, ref Vector2 lStart, ref Vector2 lEnd)
        {
            float lineLengthSquared = Vector2.DistanceSquared(lStart, lEnd);

            // A zero-length segment is a single point; returning here also keeps the division
            // below from dividing by zero.
            if (lineLengthSquared == 0)
            {
                return point - lStart;
            }

            float t = Math.Max(0, Math.Min(1, Vector2.Dot(point - lStart, lEnd - lStart) / lineLengthSquared));

            Vector2 projection = lStart + t * (lEnd - lStart);

            return point - projection;
        }

        /// <summary>
        /// Length of the same offset: the example above gives √29, about 5.39. A zero-length
        /// segment falls back to plain point distance.
        /// </summary>
        public static float PointAndLineSegmentDistance(ref Vector2 point, ref Vector2 lStart, ref Vector2 lEnd)
        {
            float lineLengthSquared = Vector2.DistanceSquared(lStart, lEnd);

            if (lineLengthSquared == 0)
            {
                return Vector2.Distance(lStart, point);
            }

            float t = Math.Max(0, Math.Min(1, Vector2.Dot(point - lStart, lEnd - lStart) / lineLengthSquared));

            Vector2 projection = lStart + t * (lEnd - lStart);

            return Vector2.Distance(point, projection);
        }

        /// <summary>
        /// Returns the clamped projection itself, (10,0) for the example above, or lStart for a
        /// zero-length segment.
        /// </summary>
        public static Vector2 ClosestPointOnLineSegment(ref Vector2 point, ref Vector2 lStart, ref Vector2 lEnd)
        {
            float lineLengthSquared = Vector2.DistanceSquared(lStart, lEnd);

            if (lineLengthSquared == 0)
            {
                return lStart;
            }

            float t = Math.Max(0, Math.Min(1, Vector2.Dot(point - lStart, lEnd - lStart) / lineLengthSquared));

            return lStart + t * (lEnd - lStart);
        }


        // main capsule intersection function
        public static float CapsuleAndSphereDistance(ref Vector2 capsuleStart, ref Vector2 capsuleEnd, float capsuleRadius,
            ref Vector2 sphereCenter, float sphereRadius)
        {
            // project point onto capsule line segment
            float distance = PointAndLineSegmentDistance(ref sphereCenter, ref capsuleStart, ref capsuleEnd);

            // The gap between the capsule surface and the circle edge, floored at 0. Example:
            // segment (0,0) to (10,0), capsule radius 2, circle at (5,10) with radius 3 give 10 -
            // 3 - 2 = 5; any overlap depth collapses to 0.
            return Math.Max(0f, distance - sphereRadius - capsuleRadius);
        }
        /// <summary>
        /// Touching counts as intersecting, since the floored gap is 0 for both contact and
        /// overlap.
        /// </summary>
        public static bool CapsuleAndSphereIntersection(ref Vector2 capsuleStart, ref Vector2 capsuleEnd, float capsuleRadius,
            ref Vector2 sphereCenter, float sphereRadius)
        {
            return CapsuleAndSphereDistance(ref capsuleStart, ref capsuleEnd, capsuleRadius, ref sphereCenter, sphereRadius) <= 0;
        }



        /// <summary>
        /// Solves |f + t·d|² = r² for the segment parameter t, and a root with t in [0,1] is a hit.
        /// Example: circle (5,0) radius 2 and segment (0,0) to (10,0) give a = 100, b = -100, c =
        /// 21, discriminant 1600 and roots 0.3 and 0.7, so true.
        /// </summary>
        public static bool LineAndCircleIntersection(ref Vector2 circleCenter, float radius, ref Vector2 lineStart, ref Vector2 lineEnd)
        {
            Vector2 d = lineEnd - lineStart;  // direction vector of line segment

            Vector2 f = lineStart - circleCenter;

            Vector2 e = lineEnd - circleCenter;

            // An endpoint inside or on the circle returns true at once, which also covers a
            // segment lying wholly inside, whose roots would both fall outside [0,1].
            if (f.Length() <= radius || e.Length() <= radius) { return true; }


            // a is zero for a zero-length segment; with its point outside the circle, b is zero
            // too, the roots become NaN, every range test fails and the result is false.
            float a = Vector2.Dot(d, d);

            float b = (2f * Vector2.Dot(f, d));

            float c = Vector2.Dot(f, f) - radius * radius;

            float discriminant = b * b - 4f * a * c;

            if (discriminant >= 0)
            {
                discriminant = (float)Math.Sqrt(discriminant);

                // either solution may be on or off the ray so need to test both
                float t1 = (-b - discriminant) / (2f * a);
                float t2 = (-b + discriminant) / (2f * a);

                // it's a segment, not a ray, so t must be between [0..1]

                if (t1 >= 0 && t1 <= 1)
                {
                    return true;
                }

                if (t2 >= 0 && t2 <= 1)
                {
                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Tests the infinite line through both points, not the segment. With the points taken
        /// relative to the centre, g is their cross product and |g|/d is the line's distance from
        /// the centre, so discr &gt; 0 means that distance is under radius. A tangent line or two
        /// equal points give 0 and false. Example: unit circle at origin and points (-2,0.5),
        /// (2,0.5) give d = 4, g = -2, discr = 16 - 4 = 12, true.
        /// </summary>
        public static bool InfiniteLineAndCircleIntersection(ref Vector2 circleCenter, float radius, ref Vector2 point1, ref Vector2 point2)
        {
            Vector2 f = point1 - circleCenter;

            Vector2 e = point2 - circleCenter;

            

            float a = e.X - f.X;

            float b = e.Y - f.Y;

            float d = (float)Math.Sqrt(a * a + b * b);

            float g = f.X * e.Y - e.X * f.Y;

            float discr = radius * radius * d * d - g * g;

            return (discr > 0);
        }





        public static float circleArea(float radius)
        {
            return (float)Math.PI * radius * radius;
        }


        /// <summary>
        /// Area of the lens where two circles overlap: each Acos term is a circular sector area and
        /// the square-root term takes away the kite formed by the two centres and the two crossing
        /// points. Example: two unit circles 1 apart give 2π/3 - √3/2, about 1.228.
        /// </summary>
        public static float crossAreaOfCircles(ref Vector2 circlePos1, ref Vector2 circlePos2, float radius1, float radius2)
        {
            if (radius1 <= 0 || radius2 <= 0) { return 0; }


            float d = Vector2.Distance(circlePos1, circlePos2);


            // Circles that only touch or lie apart share no area.
            if (d >= (radius1 + radius2))
            {
                return 0;      // If both circles are not present at all, no intersection part present
            }
            float dSqr = d * d;
            float r1Sqr = radius1 * radius1;
            float r2Sqr = radius2 * radius2;

            float denominator = 2.0f * d;

            // Equal centres are handled here, before the formula, because denominator would be
            // zero; the overlap is then the whole smaller circle.
            if (d <= 0) { return circleArea(Math.Min(radius1, radius2)); }

           
            return (r2Sqr * (float)Math.Acos((dSqr + r2Sqr - r1Sqr) / (denominator * radius2)) + r1Sqr * (float)Math.Acos((dSqr + r1Sqr - r2Sqr) / (denominator * radius1)) - 0.5f * (float)Math.Sqrt((radius2 + radius1 - d) * (d + radius2 - radius1) * (d - radius2 + radius1) * (d + radius1 + radius2)));
        }



        /// <summary>
        /// Builds a circle whose diameter runs from the far side of the first circle to the far
        /// side of the second along the line of centres. Example: (0,0) radius 2 with (3,0) radius
        /// 2 give p1 (-2,0), p2 (5,0), radius 3.5 and centre (1.5,0). Only overlapping or touching
        /// circles are merged; the outputs are set to the first circle before any test, so a false
        /// result hands back that circle.
        /// </summary>
        public static bool mergeCircles(ref Vector2 circlePos1, ref Vector2 circlePos2, float radius1, float radius2, out Vector2 pos, out float r)
        {
            pos = circlePos1;
            r = radius1;

            if (radius1 <= 0 || radius2 <= 0) { return false; }

            if (Vector2.Distance(circlePos1, circlePos2) > (radius1+radius2))
            {
                return false;
            }
            Vector2 deltaP = Vector2.Normalize(circlePos2 - circlePos1);



            Vector2 p1 = circlePos1 - deltaP * radius1;
            Vector2 p2 = circlePos2 + deltaP * radius2;
            r = Vector2.Distance(p1, p2) / 2;
            pos = p1 + deltaP * r;
            return true;
        }


        /// <summary>
        /// True when point lies inside or on any obstacle circle; squared distances avoid a square
        /// root per obstacle, and a null list counts as no obstacles.
        /// </summary>
        public static bool PointTrace(ref Vector2 point, List<NavObstacle> obstacles)
        {
            if (obstacles == null) { return false; }
            for (int i = 0; i < obstacles.Count; i++)
            {
                if (Vector2.DistanceSquared(obstacles[i].Position, point) <= (obstacles[i].Radius * obstacles[i].Radius))
                {
                    return true;
                }
            }

            return false;
        }

        // return true if it hits stuff
        public static bool LineTrace(Vector2 start, Vector2 end, List<NavObstacle> obstacles)
        {

            // find the midpoint and radius of the point to encompass the bounds of the trace

            float maxdist = Vector2.Distance(end, start);
            // Every point of the segment lies within half its length of the midpoint, so an
            // obstacle whose nearest edge is farther than that cannot touch the segment and is
            // skipped before the exact test.
            Vector2 tracemid = start + (end - start) / 2;
            // The loop reads obstacles.Count directly, so unlike PointTrace the list must not be
            // null.
            float traceradius = maxdist / 2;


            // now iterate and find if a line intersects anything
            for (int i = 0; i < obstacles.Count; i++)
            {
                // check the bounds of the trace first
                // distance to the end of the bounds

                if (Vector2.Distance(obstacles[i].Position, tracemid) - obstacles[i].Radius > traceradius)
                {
                    continue;
                }


                // The position goes into a local because a value read through the list indexer
                // cannot be passed by ref.
                Vector2 center = obstacles[i].Position;
                if (LineAndCircleIntersection(ref center, obstacles[i].Radius, ref start, ref end))
                {
                    // Returns on the first hit, so which obstacle was struck is not reported.
                    return true;
                }




            }


            return false;
        }


        /// <summary>
        /// Sweeps a circle of radius traceRadius from start to end; the swept shape is a capsule,
        /// tested against each obstacle by CapsuleAndSphereIntersection.
        /// </summary>
        public static bool SphereTrace(Vector2 start, Vector2 end, float traceRadius, List<NavObstacle> obstacles)
        {

            // find the midpoint and radius of the point to encompass the bounds of the trace

            float maxdist = Vector2.Distance(end, start);
            Vector2 tracemid = start + (end - start) / 2;
            // The cull circle grows by the sweep radius, since the capsule reaches that much
            // farther than the bare segment.
            float traceradius = maxdist / 2 + traceRadius;


            // now iterate and find if a line intersects anything
            for (int i = 0; i < obstacles.Count; i++)
            {
                // check the bounds of the trace first
                // distance to the end of the bounds

                if (Vector2.Distance(obstacles[i].Position, tracemid) - obstacles[i].Radius > traceradius)
                {
                    continue;
                }


                Vector2 center = obstacles[i].Position;

                if (CapsuleAndSphereIntersection(ref start, ref end, traceRadius, ref center, obstacles[i].Radius))
                {
                    return true;
                }




            }


            return false;
        }


        /// <summary>
        /// Same culling and segment test as the NavObstacle overload, reading SpaceTerrain's
        /// position and radius fields.
        /// </summary>
        public static bool LineTrace(Vector2 start, Vector2 end, List<SpaceTerrain> obstacles)
        {

            // find the midpoint and radius of the point to encompass the bounds of the trace

            float maxdist = Vector2.Distance(end, start);
            Vector2 tracemid = start + (end - start) / 2;
            float traceradius = maxdist / 2;


            // now iterate and find if a line intersects anything
            for (int i = 0; i < obstacles.Count; i++)
            {
                // check the bounds of the trace first
                // distance to the end of the bounds

                if (Vector2.Distance(obstacles[i].position, tracemid) - obstacles[i].radius > traceradius)
                {
                    continue;
                }
                Vector2 center = obstacles[i].position;
                if (LineAndCircleIntersection(ref center, obstacles[i].radius, ref start, ref end))
                {
                    return true;
                }


            }


            return false;
        }

        // this isn't efficient. we iterate over everything no matter what.
        public static bool LineHitTrace(Vector2 start, Vector2 end, List<SpaceTerrain> obstacles, out Vector2 closestHit)
        {
            // Reports where the segment first enters terrain: each surviving obstacle's entry
            // distance comes from LineSegmentAndCircleIntersectionDistance, the smallest is kept,
            // and closestHit is placed that far from start along the normalised direction.
            // Example: start (0,0), end (10,0) and one circle at (5,3) with radius 5 give entry 1
            // and closestHit (1,0).
            Vector2 v = end - start;
            float vlength = v.Length();
            Vector2 vdir = Vector2.Normalize(v);
            

            // find the midpoint and radius of the point to encompass the bounds of the trace

            Vector2 tracemid = start + (end - start) / 2;
            float traceradius = vlength / 2;

            // With no hit, closestHit stays at end and the method returns false.
            closestHit = end;

            bool intersected = false;

            // Starting the best distance at the full length means only entries before end move
            // closestHit; a hit entering at or past that length still sets intersected but leaves
            // closestHit at end.
            float closestDistance = Vector2.Distance(closestHit, start);


            // now iterate and find if a line intersects anything
            for (int i = 0; i < obstacles.Count; i++)
            {
                // check the bounds of the trace first
                // distance to the end of the bounds

                if (Vector2.Distance(obstacles[i].position, tracemid) - obstacles[i].radius > traceradius)
                {
                    continue;
                }


                Vector2 center = obstacles[i].position;

                float distablov = LineSegmentAndCircleIntersectionDistance(ref start, ref end, ref center, obstacles[i].radius);

                if (distablov != float.PositiveInfinity)
                {
                    if (distablov < closestDistance)
                    {
                        closestDistance = distablov;
                    }
                    intersected = true;
                }




            }

            if (intersected)
            {
                closestHit = start + vdir * closestDistance;
            }
            
            return intersected;
        }


        public static bool SphereTrace(Vector2 start, Vector2 end, float traceRadius, List<SpaceTerrain> obstacles)
        {

            // find the midpoint and radius of the point to encompass the bounds of the trace

            float maxdist = Vector2.Distance(end, start);
            Vector2 tracemid = start + (end - start) / 2;
            float traceradius = maxdist / 2 + traceRadius;


            // now iterate and find if a line intersects anything
            for (int i = 0; i < obstacles.Count; i++)
            {
                // check the bounds of the trace first
                // distance to the end of the bounds

                if (Vector2.Distance(obstacles[i].position, tracemid) - obstacles[i].radius > traceradius)
                {
                    continue;
                }


                Vector2 center = obstacles[i].position;

                if (CapsuleAndSphereIntersection(ref start, ref end, traceRadius, ref center, obstacles[i].radius))
                {
                    return true;
                }




            }


            return false;
        }


        //-----------------------------------------------------
        //-----------------------------------------------------
        //-----------------------------------------------------

        /// Finds the distance of the intersection point along a ray to a line segment, 
        /// returns -1 if the ray goes off into infinity and never hits. 			   ///

        ///    In vector notation

        ///       lineOrigin + r*lineDirection = segmentStart + s*segmentDirection

        ///    where X = cross product (NOT THE SAME AS DOT PRODUCT!)


        public static float GetLineToSegmentIntersectionDistance(Vector2 lineOrigin, Vector2 lineDirection, Vector2 segmentStart, Vector2 segmentEnd)
        {
            ///    In vector notation

            ///       lineStart + r*lineDirection = segmentStart + s*segmentDirection

            Vector2 q = lineOrigin - segmentStart;
            // With q = lineOrigin - segmentStart the equation becomes q + r·lineDirection = u·s;
            // dotting with a normal of lineDirection removes r, and crossing with s removes u,
            // which gives the two parameters below.
            Vector2 s = segmentEnd - segmentStart;


            // lineDirection turned a quarter turn; normalCompDenom equals minus the cross product
            // of s and lineDirection, so a value near zero means the ray and the segment are
            // parallel.
            Vector2 ccEdgeNormal = new Vector2(-lineDirection.Y, lineDirection.X);
            float normalCompDenom = Vector2.Dot(s, ccEdgeNormal);
            if (Math.Abs(normalCompDenom) < 0.000001)
                return -1.0f; //parallel edges 

            // t1 is r, the distance along the ray in multiples of lineDirection's length, so it is
            // a true distance only for a unit direction.
            float t1 = Vector2CrossProduct(s, q) / normalCompDenom;

            // t2 is u, the crossing as a fraction of the segment from segmentStart to segmentEnd.
            float t2 = Vector2.Dot(q, ccEdgeNormal) / normalCompDenom;

            // A hit needs the crossing at or ahead of the origin and within the segment. Example:
            // origin (0,0), direction (1,0), segment (5,-1) to (5,1) give denominator 2, t1 = 10/2
            // = 5 and t2 = 1/2 = 0.5, so 5 is returned. Valid results are never negative, so
            // callers test for >= 0.
            if ((t1 >= 0) && t2 >= 0 && t2 <= 1.0)
                return t1;

            return -1f; //no collision

        }


        /// <summary>
        /// The Z component of the 3D cross product of the two vectors with Z = 0: zero for parallel
        /// vectors, and its sign tells which side of v1 v2 lies on.
        /// </summary>
        public static float Vector2CrossProduct(Vector2 v1, Vector2 v2)
        {
            return (v1.X * v2.Y) - (v1.Y * v2.X);
        }


        //-----------------------------------------------------
        //-----------------------------------------------------
        //-----------------------------------------------------


        public static bool ProjectLineOnRectangleBounds(Vector2 lineStart, Vector2 lineDirection, Rectangle rect, out Vector2 result)
        {
            // Normalising makes the edge distances true lengths, so the smallest is the nearest
            // edge along the ray and can be scaled straight into a position.
            lineDirection.Normalize();
            // The rectangle is a copy, so shrinking it only affects this call: Right and Bottom
            // become the last column and row inside, and a rectangle 1 pixel wide or high returns
            // false below.
            rect.Height -= 1;
            rect.Width -= 1;

            if (rect.Width == 0 || rect.Height == 0)
            {
                result = lineStart;
                return false;
            }

            Vector2 tl = new Vector2(rect.Left, rect.Top);
            Vector2 tr = new Vector2(rect.Right, rect.Top);
            Vector2 bl = new Vector2(rect.Left, rect.Bottom);
            Vector2 br = new Vector2(rect.Right, rect.Bottom);
            

            // A ray that misses an edge, points away from it or runs parallel to it gets -1, which
            // the >= 0 tests below drop.
            float top = GetLineToSegmentIntersectionDistance(lineStart, lineDirection, tl, tr);
            float left = GetLineToSegmentIntersectionDistance(lineStart, lineDirection, bl, tl);
            float right = GetLineToSegmentIntersectionDistance(lineStart, lineDirection, tr, br);
            float bottom = GetLineToSegmentIntersectionDistance(lineStart, lineDirection, br, bl);

            // The byte tags number the edges 1 top, 2 left, 3 right, 4 bottom; the result is
            // chosen by distance alone.
            Tuple<byte, float> topTuple = new Tuple<byte, float>(1, top);
            Tuple<byte, float> leftTuple = new Tuple<byte, float>(2, left);
            Tuple<byte, float> rightTuple = new Tuple<byte, float>(3, right);
            Tuple<byte, float> bottomTuple = new Tuple<byte, float>(4, bottom);

            List<Tuple<byte, float>> validResults = new List<Tuple<byte, float>>(4);

            if (top >= 0)
                validResults.Add(topTuple);
            if (left >= 0)
                validResults.Add(leftTuple);
            if (right >= 0)
                validResults.Add(rightTuple);
            if (bottom >= 0)
                validResults.Add(bottomTuple);


            if (validResults.Count > 0)
            {
                // Sorting ascending puts the nearest forward edge first. Example: rect (0,0,11,11)
                // shrinks to edges at 0 and 10; from (5,5) with direction (1,0) only the right
                // edge lies ahead, at distance 5, giving (10,5).
                validResults.Sort((a,b) => a.Item2.CompareTo(b.Item2));
                result = lineStart + lineDirection * validResults.First().Item2;
                // clamp result just in case
                result = UTILITIES.ClampPositionToRectangle(result, ref rect);
                return true;
            }
            else
            {
                result = lineStart;
                return false;
            }

        }

        /// <summary>
        /// Turns a row-major cell index into its column and row in a Width-wide grid: width 4 and
        /// height 3 map index 6 to (2,1). The result is relative to the rectangle's corner, with no
        /// rect.X or rect.Y added.
        /// </summary>
        public static bool DeprojectIndexLocationOnRectangle(int index, ref Rectangle rect, out Vector2 result)
        {
            if (rect.Width == 0 || rect.Height == 0 || index < 0)
            {
                result = Vector2.Zero;
                return false;
            }

            // Indexes past the last cell, Width × Height - 1, give the bottom-right corner and
            // return false.
            if (index > (rect.Width * rect.Height) - 1)
            {
                result = new Vector2(rect.Right, rect.Bottom);
                return false;
            }

            int left = index % rect.Width;
            int top = index / rect.Width;
          

            result = new Vector2(left, top);

            return true;
        }


        /// <summary>
        /// The &amp;&amp; runs the transform only when the index was valid; the first result is
        /// passed by value as point before result is overwritten with the transformed position.
        /// </summary>
        public static bool DeprojectIndexLocationOnRectangle(int index, ref Rectangle rect, ref Matrix rectTransform, out Vector2 result)
        {
            return DeprojectIndexLocationOnRectangle(index, ref rect, out result) && DeprojectPointOnRectangle(result, ref rect, ref rectTransform, out result);
        }

        /// <summary>
        /// Clamps the point into the rectangle, then maps it through rectTransform; a zero-sized
        /// rectangle returns Vector2.Zero and false without transforming.
        /// </summary>
        public static bool DeprojectPointOnRectangle(Vector2 point, ref Rectangle rect, ref Matrix rectTransform, out Vector2 result)
        {
            if (rect.Width == 0 || rect.Height == 0)
            {
                result = Vector2.Zero;
                return false;
            }
            point = ClampPositionToRectangle(point, ref rect);

            Vector2.Transform(ref point, ref rectTransform, out result);
            return true;
        }

        /// <summary>
        /// Moves from start toward end by at most speed × deltaTime and snaps to end once the
        /// remaining gap fits in one step. Example: (0,0) to (10,0) at speed 4 with deltaTime 0.5
        /// moves to (2,0).
        /// </summary>
        public static Vector2 InterpVector2(ref Vector2 start, ref Vector2 end, float speed, float deltaTime)
        {
            Vector2 difference = end - start;

            if (difference == Vector2.Zero)
            {
                return end;
            }
            else if (difference.Length() > speed * deltaTime)
            {
                return start + Vector2.Normalize(difference) * speed * deltaTime;
            }
            else
            {
                return end;
            }

        }


        /// <summary>
        /// Destination helpers: each returns a target point computed from the positions given,
        /// without writing any of them.
        /// </summary>
        public static class AI
        {

            /// <summary>
            /// Picks the point desiredDistance from targetPos on the side currentPos is on, so the
            /// mover closes in or backs off in a straight line: current (10,0), target (0,0),
            /// distance 4 give (4,0). Coinciding positions have no direction to normalise, so an
            /// offset from RANDOM.getCirclePoint2 is used instead.
            /// </summary>
            public static Vector2 GetApproachLocation(ref Vector2 currentPos, ref Vector2 targetPos, float desiredDistance)
            {
                Vector2 difference = currentPos - targetPos;
                if (difference.LengthSquared() == 0)
                {
                    return targetPos + RANDOM.getCirclePoint2(desiredDistance);
                }
                else
                {
                    return targetPos + Vector2.Normalize(difference) * desiredDistance;
                }
            }


            /// <summary>
            /// Keeps the mover in a distance band: negative limits become 0, equal limits reduce to
            /// GetApproachLocation, reversed limits are swapped, and inside the band the current
            /// position comes back so no movement is asked for. Example: band 5 to 10 with the
            /// mover 12 away gives the approach point at 10; 3 away gives the point at 5.
            /// </summary>
            public static Vector2 GetFollowLocation(ref Vector2 currentPos, ref Vector2 targetPos, float minDistance, float maxDistance)
            {
                minDistance = Math.Max(minDistance, 0);
                maxDistance = Math.Max(maxDistance, 0);
                if (minDistance == maxDistance)
                {
                    return GetApproachLocation(ref currentPos, ref targetPos, minDistance);
                }



                if (minDistance > maxDistance)
                {
                    float temp = minDistance;
                    minDistance = maxDistance;
                    maxDistance = temp;
                }


                float currentDistance = (currentPos - targetPos).Length();
                if (currentDistance > maxDistance)
                {
                    return GetApproachLocation(ref currentPos, ref targetPos, maxDistance);
                }
                else if (currentDistance < minDistance)
                {
                    return GetApproachLocation(ref currentPos, ref targetPos, minDistance);
                }
                else
                {
                    return currentPos;
                }
            }


            /// <summary>
            /// Outside desiredRadius this approaches the orbit. Inside, it aims at 99% of the
            /// radius on the current bearing plus a tangent step of ratio × distance, about
            /// distance²/radius, so the sideways push grows as the mover nears the orbit. Example:
            /// target (0,0), mover (5,0), radius 10 give (9.9,0) + (0,1) × 0.5 × 5, about
            /// (9.9,2.5).
            /// </summary>
            public static Vector2 GetOrbitingDestination(ref Vector2 currentPos, ref Vector2 targetPos, float desiredRadius)
            {
                desiredRadius = Math.Max(desiredRadius, 0);
                Vector2 difference = currentPos - targetPos;

                if (currentPos == targetPos)
                {
                    return targetPos + RANDOM.getCirclePoint2(desiredRadius);
                }

                Vector2 normDif = Vector2.Normalize(difference);

                Vector2 tangent = new Vector2(-normDif.Y, normDif.X);

                float distance = difference.Length();
                if (distance > desiredRadius)
                {
                    return GetApproachLocation(ref currentPos, ref targetPos, desiredRadius);
                }


                float ratio = distance / (desiredRadius + 0.001f);

                ratio = MathHelper.Clamp(ratio, 0, 1);



                return targetPos + Vector2.Normalize(difference) * desiredRadius * 0.99f + tangent * ratio * distance;
            }

            /// <summary>
            /// Projects the mover onto the orbit circle, then rotates that point about the target
            /// by rotationAmount radians. Example: mover (5,0), target (0,0), radius 10 and π/2
            /// give (0,10).
            /// </summary>
            public static Vector2 GetPointOnOrbit(ref Vector2 currentPos, ref Vector2 targetPos, float desiredRadius, float rotationAmount)
            {
                desiredRadius = Math.Max(desiredRadius, 0);
                Vector2 difference = currentPos - targetPos;
                if (currentPos == targetPos)
                {
                    return targetPos + RANDOM.getCirclePoint2(desiredRadius);
                }

                Matrix rot = Matrix.CreateRotationZ(rotationAmount);

                difference = Vector2.Normalize(difference) * desiredRadius;

                return targetPos + Vector2.Transform(difference, rot);
            }


            /// <summary>
            /// Aims beside the target, passingDistance off the line from mover to target, so flying
            /// straight there passes the target at that distance. Example: mover (0,0), target
            /// (10,0), distance 3 give tangent (0,-1) and the point (10,-3); a negative distance
            /// picks the other side.
            /// </summary>
            public static Vector2 GetFlyByLocation(ref Vector2 currentPos, ref Vector2 targetPos, float passingDistance)
            {
                Vector2 difference = targetPos - currentPos;

                Vector2 tangent;
                tangent.X = difference.Y;
                tangent.Y = -difference.X;

                tangent.Normalize();

                return targetPos + tangent * passingDistance;

            }


            public static Vector2 GetAvoidLocation(ref Vector2 currentPos, ref Vector2 avoidedLocation, float desiredDistance, List<ObstaclePoint> obstacles)
            {



                return new Vector2();
            }
            

            /// <summary>
            /// Steps away from the enemies' average position by desiredDistance; if the enemy
            /// nearest that point is still closer than desiredDistance, the point is pushed on by
            /// desiredDistance plus that enemy's distance. Example: enemies at (-10,0) and (8,0),
            /// mover (0,0), distance 5: average (-1,0), projection (5,0), nearest enemy 3 away,
            /// result (13,0).
            /// </summary>
            public static Vector2 GetRunAwayLocation(Vector2 currentPos, List<Ship> enemies, float desiredDistance, List<ObstaclePoint> obstacles)
            {
                // A negative distance is flipped so the step leads away from the enemies rather
                // than toward them.
                if (desiredDistance < 0)
                {
                    desiredDistance *= -1;
                }
                if (enemies == null || enemies.Count == 0)
                {
                    return currentPos + RANDOM.getCirclePoint2(desiredDistance);
                }


                Vector2 averageEnemyPosition = Vector2.Zero;
                for (int i = 0; i < enemies.Count; i++)
                {
                    averageEnemyPosition += enemies[i].position;
                }
                averageEnemyPosition /= enemies.Count;

                Vector2 diff = (currentPos - averageEnemyPosition);
                Vector2 projectedLocation = currentPos + Vector2.Normalize(diff) * desiredDistance;

                // minDistance holds a squared distance, which is why it is compared with
                // desiredDistance squared and square-rooted for the push.
                float minDistance = float.PositiveInfinity;
                for (int i = 0; i < enemies.Count; i++)
                {
                    float distanceSquared = Vector2.DistanceSquared(enemies[i].position, projectedLocation);
                    if (distanceSquared < minDistance)
                    {
                        minDistance = distanceSquared;
                    }
                }


                if (minDistance < desiredDistance * desiredDistance)
                {
                    projectedLocation += Vector2.Normalize(diff) * (desiredDistance + (float)Math.Sqrt(minDistance));
                }



                return projectedLocation;
            }

            /// <summary>
            /// Maps a turret type to a threat weight by the part of its enum name before the first
            /// underscore, lowercased and compared whole, so the sh prefix is not taken for s. A
            /// name without an underscore is compared whole; an unlisted prefix weighs 1.0, the
            /// same as t.
            /// </summary>
            public static float GetTurretTypeThreat(TurretType type)
            {
                string[] split = type.ToString().ToLower().Split(new string[] { "_" }, StringSplitOptions.None);
                if (split.Length > 0)
                {
                    if (split[0] == "t")
                    {
                        return 1.0f;
                    }
                    if (split[0] == "s")
                    {
                        return 1.5f;
                    }
                    if (split[0] == "m")
                    {
                        return 2.0f;
                    }
                    if (split[0] == "l")
                    {
                        return 3.0f;
                    }
                    if (split[0] == "h")
                    {
                        return 4.0f;
                    }
                    if (split[0] == "sh")
                    {
                        return 6.0f;
                    }
                    if (split[0] == "x")
                    {
                        return 4.0f;
                    }
                }
                return 1.0f;
            }
        }



        // Utilities for replication
        public static class REPLICATION
        {


            /// <summary>
            /// Maps value from [min, max] onto 0 to 255: reversed bounds are swapped, the value is
            /// clamped, and the cast truncates. Example: range 0 to 10 and value 5 give 127.5, sent
            /// as 127, which DequantizeFloat8 turns back into about 4.98. min and max must differ,
            /// as their difference is the divisor.
            /// </summary>
            public static byte QuantizeFloat8(float value, float min, float max)
            {
                if (max < min)
                {
                    float temp = min;
                    min = max;
                    max = temp;
                }
                value = Math.Max(value, min);
                value = Math.Min(value, max);

                return (byte)((value - min) * 255.0f / (max - min));
            }

            /// <summary>
            /// Inverse mapping: 0 gives min, 255 gives max, each step is (max - min)/255; the
            /// bounds must match those used to quantize, in either order.
            /// </summary>
            public static float DequantizeFloat8(byte value, float min, float max)
            {
                if (max < min)
                {
                    float temp = min;
                    min = max;
                    max = temp;
                }
                return (float)value / 255.0f * (max - min) + min;
            }


            // for when that's just not good enough, i guess :/
            public static ushort QuantizeFloat16(float value, float min, float max)
            {
                // 16-bit form of QuantizeFloat8 with 65535 steps: range -1 to 1 and value 0 give
                // 32767.5, truncated to 32767.
                if (max < min)
                {
                    float temp = min;
                    min = max;
                    max = temp;
                }
                value = Math.Max(value, min);
                value = Math.Min(value, max);

                return (ushort)((value - min) * 65535.0f / (max - min));
            }

            /// <summary>
            /// Inverse of QuantizeFloat16: 32767 over -1 to 1 comes back as about -0.0000153, half
            /// a step below 0 because of the truncation.
            /// </summary>
            public static float DequantizeFloat16(ushort value, float min, float max)
            {
                if (max < min)
                {
                    float temp = min;
                    min = max;
                    max = temp;
                }
                return (float)value / 65535.0f * (max - min) + min;
            }






        }








    }
}
