/*
 * Base state for moving game objects: position, velocity, rotation, a world transform and an
 * integer bounding box, plus ordering by id. The static calculateBoundingRectangle overloads turn
 * a local rectangle and a transform into the axis-aligned box that encloses it. stopDrifting damps
 * motion according to elapsed time. Subclasses such as Bullet fill transform and bBox during their
 * own updates and may override ApplyBulletImpact, which does nothing here.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class Actor : IComparable
    {
        public Point grid;// the 'cell' the pilot occupies

        public ulong id;

        public Vector2 position;
        public Vector2 velocity;
        public Vector2 artOrigin;

        public float rotationAngle;
        public float rotationVelocity;

        /// <summary>
        /// Bullet.update rebuilds this every tick through getTransform.
        /// </summary>
        public Matrix transform;
        public Matrix inverseTransform;

        public Rectangle bBox;
        public float hackingAvailable = 1;
        public bool rubberOverried = true;
        public float rubberDuration;
        public Vector2 rubberVelocity;
        public float rotationOnServer;

        /// <summary>
        /// Transforms all four corners and takes their minimum and maximum, so the result encloses
        /// a rotated shape. Example: rectangle (0,0,10,20) under a 90 degree Z rotation maps its
        /// corners to (0,0), (0,10), (-20,0) and (-20,10), giving Rectangle(-20, 0, 20, 10).
        /// </summary>
        public static Rectangle calculateBoundingRectangle(Rectangle rectangle, Matrix transform)
        {
            // Get all four corners in local space
            Vector2 leftTop = new Vector2(rectangle.Left, rectangle.Top);
            Vector2 rightTop = new Vector2(rectangle.Right, rectangle.Top);
            Vector2 leftBottom = new Vector2(rectangle.Left, rectangle.Bottom);
            Vector2 rightBottom = new Vector2(rectangle.Right, rectangle.Bottom);

            // Transform all four corners into work space
            Vector2.Transform(ref leftTop, ref transform, out leftTop);
            Vector2.Transform(ref rightTop, ref transform, out rightTop);
            Vector2.Transform(ref leftBottom, ref transform, out leftBottom);
            Vector2.Transform(ref rightBottom, ref transform, out rightBottom);

            // Find the minimum and maximum extents of the rectangle in work space
            Vector2 min = Vector2.Min(Vector2.Min(leftTop, rightTop), Vector2.Min(leftBottom, rightBottom));
            Vector2 max = Vector2.Max(Vector2.Max(leftTop, rightTop), Vector2.Max(leftBottom, rightBottom));

            // Return that as a rectangle
            return new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
        }

        /// <summary>
        /// Does the same corner calculation and also returns the unrounded extents in fbBox, so a
        /// caller gets the exact float box alongside the truncated integer one.
        /// </summary>
        public static Rectangle calculateBoundingRectangle(Rectangle rectangle, Matrix transform, out fRectangle fbBox)
        {
            // Get all four corners in local space
            Vector2 leftTop = new Vector2(rectangle.Left, rectangle.Top);
            Vector2 rightTop = new Vector2(rectangle.Right, rectangle.Top);
            Vector2 leftBottom = new Vector2(rectangle.Left, rectangle.Bottom);
            Vector2 rightBottom = new Vector2(rectangle.Right, rectangle.Bottom);

            // Transform all four corners into work space
            Vector2.Transform(ref leftTop, ref transform, out leftTop);
            Vector2.Transform(ref rightTop, ref transform, out rightTop);
            Vector2.Transform(ref leftBottom, ref transform, out leftBottom);
            Vector2.Transform(ref rightBottom, ref transform, out rightBottom);

            // Find the minimum and maximum extents of the rectangle in work space
            Vector2 min = Vector2.Min(Vector2.Min(leftTop, rightTop), Vector2.Min(leftBottom, rightBottom));
            Vector2 max = Vector2.Max(Vector2.Max(leftTop, rightTop), Vector2.Max(leftBottom, rightBottom));
            fbBox = new fRectangle(min.X, min.Y, max.X - min.X, max.Y - min.Y);
            // Return that as a rectangle
            return new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
        }

        #region IComparable Members

        /// <summary>
        /// Orders actors by id, so a sort puts them in ascending id order; a null argument ranks
        /// before this actor.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            else
            {
                Actor temp = obj as Actor;
                return id.CompareTo(temp.id);
            }
        }

        #endregion

        #region Methods

        public virtual void ApplyBulletImpact(Vector2 direction, Vector2 impactPos, float force)
        { // Apply a physical impact to a ship
        }

        /// <summary>
        /// Scales linear and angular velocity by factors tied to elapsed time. With elapsed 0.5,
        /// velocity keeps 88 percent and rotation velocity keeps 99 percent, so drift dies out much
        /// faster than spin. Called every tick, the decay compounds.
        /// </summary>
        public void stopDrifting(float elapsed)
        {
            velocity *= (1 - 0.24f * elapsed);
            rotationVelocity *= (1 - 0.02f * elapsed);
        }


        #endregion
    }
}
