/*
 * Models a terrain body placed in the world: its art, a per-pixel collision mask, and a transform
 * that maps its pixel grid, centred on artOrigin, to a world position and rotation. Every
 * constructor sets size and mask, then builds the transform and the world-space box that each test
 * checks first. Point, missile and bullet tests map a world point back into pixel coordinates with
 * the inverse transform and read the mask at x + y*Width. Ship contact lazily builds world boxes
 * for 32x32 chunks, maps solid terrain pixels into the ship's pixel grid and pushes the ship away
 * from the terrain's centre; doCollision also wears down the ship's art alpha.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using WaywardExtensions;
using CoOpSpRpG.Structs;

namespace CoOpSpRpG
{
    public class SpaceTerrain:Actor
    {
        public int Width;
        public int Height;
        /// <summary>
        /// Stays -1 unless the batch-number constructor sets it.
        /// </summary>
        public int batch = -1;
        public Texture2D top;
        public Texture2D bump;
        public Texture2D spec;
        public Texture2D emit;
        public bool[] collisionData; //Width*Height
        /// <summary>
        /// Chunk boxes in pixel space with their start indices; buildChunks maps them into world
        /// space the first time ship contact is tested.
        /// </summary>
        TerrainChunk[] rchunk;
        /// <summary>
        /// World-space chunk boxes, null until the first ship contact test; calculateBBox does not
        /// rebuild them.
        /// </summary>
        public TerrainChunk[] chunks;
        /// <summary>
        /// type and index select the art in the SCREEN_MANAGER tables and are set only by the two
        /// constructors that read those tables.
        /// </summary>
        public UInt16 type;
        public int index;
        /// <summary>
        /// Used by testProximity, which accepts points nearer than 1.2 times this distance from
        /// position.
        /// </summary>
        public float radius;
        public string name;

        public bool diggable;

        /// <summary>
        /// Builds from an explicit size with no textures, so top, bump, spec and emit stay null.
        /// </summary>
        public SpaceTerrain(string name, int width, int height, bool[] collide, Vector2 pos, float rot, float rad, bool dig, TerrainChunk[] chunkSource)
        {
            this.name = name;
            Width = width;
            Height = height;
            collisionData = collide;
            position = pos;
            rotationAngle = rot;
            radius = rad;
            diggable = dig;
            rchunk = chunkSource;
            // Integer halving: a 65x40 size gives artOrigin (32,20).
            artOrigin = new Vector2((float)(Width / 2), (float)(Height / 2));
            // Order matters: move the art centre to the origin, rotate about it, then move to
            // position. With a 64x64 size, position (100,200) and no rotation, pixel (0,0) maps to
            // world (68,168).
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));

            // This world box around the rotated rectangle is the cheap first test for every
            // collision check below.
            bBox = Actor.calculateBoundingRectangle(new Rectangle(0, 0,
                                                                  Width,
                                                                  Height), transform);
        }

        public SpaceTerrain(string name, Texture2D t, Texture2D b, Texture2D s, Texture2D e, bool[] collide, Vector2 pos, float rot, float rad, bool dig, TerrainChunk[] chunkSource)
        {
            this.name = name;
            top = t;
            bump = b;
            spec = s;
            emit = e;
            // Size comes from the top texture, so t must be non-null here.
            Width = t.Width;
            Height = t.Height;
            collisionData = collide;
            position = pos;
            rotationAngle = rot;
            radius = rad;
            diggable = dig;
            rchunk = chunkSource;
            artOrigin = new Vector2((float)(Width / 2), (float)(Height / 2));
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));

            bBox = Actor.calculateBoundingRectangle(new Rectangle(0, 0,
                                                                  Width,
                                                                  Height), transform);
        }
        /// <summary>
        /// Same as the constructor above, plus a batch number.
        /// </summary>
        public SpaceTerrain(string name, Texture2D t, Texture2D b, Texture2D s, Texture2D e, bool[] collide, Vector2 pos, float rot, float rad, bool dig, TerrainChunk[] chunkSource, int batchNumber)
        {
            this.name = name;
            batch = batchNumber;
            top = t;
            bump = b;
            spec = s;
            emit = e;
            Width = t.Width;
            Height = t.Height;
            collisionData = collide;
            position = pos;
            rotationAngle = rot;
            radius = rad;
            diggable = dig;
            rchunk = chunkSource;
            artOrigin = new Vector2((float)(Width / 2), (float)(Height / 2));
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));

            bBox = Actor.calculateBoundingRectangle(new Rectangle(0, 0,
                                                                  Width,
                                                                  Height), transform);
        }

        public SpaceTerrain(string name, UInt16 t, int artIndex, Vector2 pos, float rot)
        {
            this.name = name;
            type = t;
            index = artIndex;
            // Art comes from SCREEN_MANAGER tables indexed by type and then by artIndex.
            top = SCREEN_MANAGER.BackdropArt[t][artIndex];
            emit = null;
            // bump and spec are read only when the type has bump art, and emit only when it also
            // has emit art; otherwise they stay null.
            if (SCREEN_MANAGER.BackdropBump.ContainsKey(t))
            {
                bump = SCREEN_MANAGER.BackdropBump[t][artIndex];
                spec = SCREEN_MANAGER.BackdropSpec[t][artIndex];
                if (SCREEN_MANAGER.BackdropEmit.ContainsKey(t))
                {
                    emit = SCREEN_MANAGER.BackdropEmit[t][artIndex];
                }
            }
            // With no top texture, Width and Height stay 0.
            if (top != null)
            {
                Width = top.Width;
                Height = top.Height;
            }
            collisionData = SCREEN_MANAGER.BackdropCollisions[t][artIndex];
            radius = SCREEN_MANAGER.BackdropRadius[t][artIndex];
            position = pos;
            rotationAngle = rot;
            artOrigin = new Vector2((float)(Width / 2), (float)(Height / 2));
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));

            bBox = Actor.calculateBoundingRectangle(new Rectangle(0, 0,
                                                                  Width,
                                                                  Height), transform);
        }

        public SpaceTerrain(string name, UInt16 t, Vector2 pos, float rot)
        {
            this.name = name;
            type = t;
            // Picks an art index at random from the type's art list; bump and spec are then read
            // directly, without the checks in the constructor above.
            index = RANDOM.Next(SCREEN_MANAGER.BackdropArt[t].Length);
            top = SCREEN_MANAGER.BackdropArt[t][index];
            bump = SCREEN_MANAGER.BackdropBump[t][index];
            spec = SCREEN_MANAGER.BackdropSpec[t][index];
            Width = SCREEN_MANAGER.BackdropArt[t][index].Width;
            Height = SCREEN_MANAGER.BackdropArt[t][index].Height;
            collisionData = SCREEN_MANAGER.BackdropCollisions[t][index];
            radius = SCREEN_MANAGER.BackdropRadius[t][index];
            artOrigin = new Vector2((float)(Width / 2), (float)(Height / 2));
            position = pos;
            rotationAngle = rot;
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));

            bBox = Actor.calculateBoundingRectangle(new Rectangle(0, 0,
                                                                  Width,
                                                                  Height), transform);
        }

        /// <summary>
        /// Call after changing position or rotationAngle so transform and bBox match again; the
        /// chunk boxes keep their earlier placement.
        /// </summary>
        public void calculateBBox()
        {
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));

            bBox = Actor.calculateBoundingRectangle(new Rectangle(0, 0,
                                                                  Width,
                                                                  Height), transform);
        }

        /// <summary>
        /// Passes only when the 1x1 box at the truncated spot meets bBox and the spot is nearer
        /// than 1.2*radius to position; with radius 100 that means under 120. The session is not
        /// used.
        /// </summary>
        public bool testProximity(Vector2 spot, BattleSession session)
        {
            Rectangle spotRect = new Rectangle((int)spot.X, (int)spot.Y, 1, 1);

            if (bBox.Intersects(spotRect) && Vector2.Distance(spot, position) < (radius * 1.2f))
            {
                return true;
            }
            return false;
        }
        public bool testCollision(Missile bullet, BattleSession session)
        {
            // The box test gates the per-pixel check.
            if (bullet.bBox.Intersects(bBox))
            {
                // The bullet's transform followed by the inverse terrain transform maps the
                // bullet's own pixel space into this terrain's pixel space.
                Matrix mat = (bullet).getTransform(bullet.position) * Matrix.Invert(transform);
                // The bullet's art origin becomes its centre in terrain pixels, which is then
                // rounded to a mask cell.
                Vector2 point = Vector2.Transform(bullet.artOrigin, mat);
                int x = (int)Math.Round((double)point.X);
                int y = (int)Math.Round((double)point.Y);
                // Cells outside the grid count as no hit, which also keeps the mask index in
                // range.
                if (0 <= x && x < this.Width && 0 <= y && y < this.Height)
                {
                    int index = x + y * Width;
                    if (collisionData[index])
                    {
                        // Effect 0 means none; any other effect is applied with the mask index of
                        // the hit pixel.
                        if (bullet.effect != (ushort)0)
                        {
                            WEAPON_EFFECT.apply((bullet).effect, (bullet), this, index, session);
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same per-pixel test as the missile overload.
        /// </summary>
        public bool testCollision(Bullet bullet, BattleSession session)
        {
            if (bullet.bBox.Intersects(bBox))
            {
                Matrix mat = (bullet).getTransform(bullet.position) * Matrix.Invert(transform);
                Vector2 point = Vector2.Transform(bullet.artOrigin, mat);
                int x = (int)Math.Round((double)point.X);
                int y = (int)Math.Round((double)point.Y);

                if (0 <= x && x < this.Width && 0 <= y && y < this.Height)
                {
                    int index = x + y * Width;
                    if (collisionData[index])
                    {
                        if (bullet.effect != (ushort)0)
                        {
                            WEAPON_EFFECT.apply((bullet).effect, (bullet), this, index, session);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tests a single world point: the inverse transform gives its pixel, which is rounded and
        /// read from the mask; points outside the grid are empty.
        /// </summary>
        public bool testCollision(Vector2 p, BattleSession session)
        {
            Rectangle spotRect = new Rectangle((int)p.X, (int)p.Y, 1, 1);
            if (bBox.Intersects(spotRect))
            {
                Matrix mat = Matrix.Invert(transform);
                Vector2 point = Vector2.Transform(p, mat);
                int x = (int)Math.Round((double)point.X);
                int y = (int)Math.Round((double)point.Y);
                if (0 <= x && x < this.Width && 0 <= y && y < this.Height)
                {
                    int index = x + y * Width;
                    return collisionData[index];
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each source chunk box into world space and copies its start index; runs once, from
        /// the first ship contact test.
        /// </summary>
        void buildChunks()
        {
            chunks = new TerrainChunk[rchunk.Length];

            // Built from position and rotation the same way as transform, so it matches transform
            // at build time.
            Matrix physTransL = Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) * Matrix.CreateRotationZ(rotationAngle) * Matrix.CreateTranslation(new Vector3(position, 0));
            for (int i = 0; i < chunks.Length; i++)
            {
                chunks[i] = new TerrainChunk();
                chunks[i].bBox = Actor.calculateBoundingRectangle(rchunk[i].bBox, physTransL);
                chunks[i].startIndex = rchunk[i].startIndex;
            }
        }

        /// <summary>
        /// Finds a solid pixel by scanning one random line in from one side, and returns it in
        /// world space.
        /// </summary>
        public Vector2 randomEdgePixelSpot()
        {
            Vector2 res = Vector2.Zero;

            bool found = false;

            int count = 0;
            while (found == false)
            {
                // Cases 0 and 1 scan a random column downward and upward, cases 2 and 3 a random
                // row rightward and leftward; the outermost line on each side is never scanned.
                int direction = RANDOM.Next(4);
                switch (direction)
                {
                    case 0:
                        int row = 1 + RANDOM.Next(Width - 2);
                        // The scan does not stop at the first hit, so the last solid pixel met
                        // wins: for case 0 that is the one with the largest y.
                        for (int i = 1; i < (Height - 1); i++)
                        {
                            int ind = Width * i + row;
                            if (this.collisionData[ind])
                            {
                                res = new Vector2(row,i);
                                found = true;
                            }
                        }
                        break;
                    case 1:
                        row = 1 + RANDOM.Next(Width - 2);
                        // Scanning upward, the last hit is the solid pixel with the smallest y.
                        for (int i = (Height - 2); i > 0; i--)
                        {
                            int ind = Width * i + row;
                            if (this.collisionData[ind])
                            {
                                res = new Vector2(row,i);
                                found = true;
                            }
                        }
                        break;
                    case 2:
                        int column = 1 + RANDOM.Next(Height - 2);
                        // Left to right, the last hit is the rightmost solid pixel in the row.
                        for (int i = 1; i < (Width - 1); i++)
                        {
                            int ind = Width * column + i;
                            if (this.collisionData[ind])
                            {
                                res = new Vector2(i,column);
                                found = true;
                            }
                        }
                        break;
                    case 3:
                        column = 1 + RANDOM.Next(Height - 2);
                        // Right to left, the last hit is the leftmost solid pixel in the row.
                        for (int i = (Width - 2); i > 0; i--)
                        {
                            int ind = Width * column + i;
                            if (this.collisionData[ind])
                            {
                                res = new Vector2(i,column);
                                found = true;
                            }
                        }
                        break;
                }
                count++;
                // After the ninth scan the terrain's own position is returned instead.
                if (count > 8)
                {
                    return this.position;
                }
            }
            // Same mapping as transform: subtract artOrigin, rotate, then add position.
            Matrix trans = Matrix.CreateRotationZ(rotationAngle);
            res = res - artOrigin;
            res = Vector2.Transform(res, trans);
            return (position + res);
        }
        /// <summary>
        /// Wears down the ship's art where solid terrain pixels overlap it, then pushes the ship
        /// away, but only when some pixel was worn.
        /// </summary>
        public void doCollision(Ship ship)
        {
            // The pooled update is taken only on the first worn pixel, so a contact with no
            // overlap publishes nothing and leaves velocity unchanged.
            SpriteUpdate s = null;
            int sum = 0;

            if (chunks == null)
            {
                buildChunks();
            }

            for (int j = 0; j < chunks.Length; j++)
            {
                // Only chunks whose world box overlaps the ship's box are scanned pixel by pixel.
                if (ship.bBox.Intersects(chunks[j].bBox))
                {
                    /// GET TRANSFORM MATRIX RELATIVE TO SHIP ART ORIGIN
                    Matrix invTransL = this.transform * Matrix.Invert(ship.transform);
                    //OPTIMIZATION: just makes up numbers for dimensions
                    for (int h = 0; h < 32; h++)
                    {
                        for (int w = 0; w < 32; w++)
                        {
                            // startIndex is the flat index of the chunk's top-left pixel, so
                            // adding w and h whole rows walks the 32x32 block.
                            int chunkIndex = chunks[j].startIndex + w + h * this.Width;

                            if (this.collisionData[chunkIndex])//If the point in question is not transparent
                            {
                                // Recovers the pixel's column and row: with Width 256 and
                                // startIndex 8224, the top-left is (8224 % 256, 8224 / 256) = (32,
                                // 32).
                                int colX = w + chunks[j].startIndex % this.Width;
                                int colY = h + chunks[j].startIndex / this.Width;
                                //transform the collision point into the ship's cordinate space:
                                Vector2 input = new Vector2(colX, colY);
                                Vector2 inputInShip = Vector2.Transform(input, invTransL);

                                // Rounded to the nearest ship pixel; points outside the ship's
                                // grid are ignored.
                                colX = (int)Math.Round((double)inputInShip.X);
                                colY = (int)Math.Round((double)inputInShip.Y);

                                if (0 <= colX && colX < ship.Width && 0 <= colY && colY < ship.Height)
                                {
                                    int curr = colX + colY * ship.Width;
                                    // Top layer first: its alpha drops by up to 16 per overlapping
                                    // pixel, and the amount removed is recorded in the update.
                                    if (ship.topD[curr].A > 0)
                                    {
                                        if (s == null)
                                        {
                                            s = SpriteUpdate.newPooled();
                                        }
                                        if (ship.topD[curr].A < 16)
                                        {
                                            s.add(curr, true, true, ship.topD[curr].A);
                                            ship.topD[curr].A = 0;
                                        }
                                        else
                                        {
                                            s.add(curr, true, true, 16);
                                            ship.topD[curr].A = (byte)((int)ship.topD[curr].A - 16);
                                        }
                                        // sum takes the alpha left after the cut, so a pixel worn
                                        // to 0 adds nothing; bottom-layer hits never add to sum.
                                        sum += (int)(ship.topD[curr].A);
                                        ship.dataChangedT = true;
                                    }
                                    else if (ship.botD[curr].A > 0)
                                    {
                                        if (s == null)
                                        {
                                            s = SpriteUpdate.newPooled();
                                        }
                                        // The bottom layer is worn only where the top alpha is
                                        // already 0, by up to 32 per pixel.
                                        if (ship.botD[curr].A < 32)
                                        {
                                            s.add(curr, false, true, ship.botD[curr].A);
                                            ship.botD[curr].A = 0;
                                        }
                                        else
                                        {
                                            s.add(curr, false, true, 32);
                                            ship.botD[curr].A = (byte)((int)ship.botD[curr].A - 32);
                                        }
                                        ship.dataChangedB = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Vector2 directionOfPush;
            if (this.position != ship.position)
            {
                // The push runs from the terrain's centre to the ship's; equal positions use
                // UnitY, because normalizing a zero vector gives NaN.
                directionOfPush = Vector2.Normalize(ship.position - this.position);
            }
            else
            {
                directionOfPush = Vector2.UnitY;
            }

            if (s != null)///destructible SquareParts are impacted
            {

                // Passes the collected pixel changes to the ship's publisher.
                ship.publisher.publishClient(s);
                if (ship.cosm != null)
                {
                    // Example: sum 100 becomes 2000; with mass 400 the ship gains 5 units of
                    // velocity along the push.
                    sum *= 20;
                    float mass = (float)ship.cosm.mass;
                    if (mass > 0 && sum > 0)
                    {
                        Vector2 addV = directionOfPush * sum / mass;
                        ship.velocity += addV;
                        // When the push points along the ship's travel (dot above 0.2) and speed
                        // exceeds 50, the ship gets a spin of -0.4 times that dot and its speed is
                        // capped at 50.
                        if (Vector2.Dot(Vector2.Normalize(addV), Vector2.Normalize(ship.velocity)) > 0.2 && ship.velocity.Length() > 50.0f)
                        {
                            ship.rotationVelocity = -Vector2.Dot(Vector2.Normalize(addV), Vector2.Normalize(ship.velocity)) * 0.4f;
                            ship.velocity = Vector2.Normalize(ship.velocity) * 50;
                        }
                    }
                }
                else
                {
                    // Without cosm the push is sum/255, with no mass and no speed cap.
                    ship.velocity += directionOfPush * sum / 255;
                }
                if (PLAYER.currentShip == ship)
                {
                    // Adds 50 to PLAYER.shake only for the player's current ship.
                    PLAYER.shake += 50;
                }
            }
        }

        /// <summary>
        /// Pushes the ship away by the same rule as doCollision without wearing its art: sum counts
        /// the top alpha of every overlapping pixel, and mass comes from checkMassFast.
        /// </summary>
        public void doPainlessBounce(Ship ship)
        {
            int sum = 0;

            if (chunks == null)
            {
                buildChunks();
            }

            for (int j = 0; j < chunks.Length; j++)
            {
                if (ship.bBox.Intersects(chunks[j].bBox))
                {
                    /// GET TRANSFORM MATRIX RELATIVE TO SHIP ART ORIGIN
                    Matrix invTransL = this.transform * Matrix.Invert(ship.transform);
                    //OPTIMIZATION: just makes up numbers for dimensions
                    for (int h = 0; h < 32; h++)
                    {
                        for (int w = 0; w < 32; w++)
                        {
                            int chunkIndex = chunks[j].startIndex + w + h * this.Width;

                            if (this.collisionData[chunkIndex])//If the point in question is not transparent
                            {
                                int colX = w + chunks[j].startIndex % this.Width;
                                int colY = h + chunks[j].startIndex / this.Width;
                                //transform the collision point into the ship's cordinate space:
                                Vector2 input = new Vector2(colX, colY);
                                Vector2 inputInShip = Vector2.Transform(input, invTransL);

                                colX = (int)Math.Round((double)inputInShip.X);
                                colY = (int)Math.Round((double)inputInShip.Y);

                                if (0 <= colX && colX < ship.Width && 0 <= colY && colY < ship.Height)
                                {
                                    int curr = colX + colY * ship.Width;
                                    if (ship.topD[curr].A > 0)
                                    {
                                        // Alpha is read, never changed, and bottom-layer pixels
                                        // are ignored.
                                        sum += (int)(ship.topD[curr].A);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Vector2 directionOfPush;
            if (this.position != ship.position)
            {
                directionOfPush = Vector2.Normalize(ship.position - this.position);
            }
            else
            {
                directionOfPush =  Vector2.UnitY;
            }

            // Example: sum 255 gives 5100; with mass 1020 the push adds 5 along the direction.
            sum *= 20;
            float mass = (float)ship.checkMassFast();
            if (mass > 0 && sum > 0)
            {
                Vector2 addV = directionOfPush * sum / mass;
                ship.velocity += addV;
                if (Vector2.Dot(Vector2.Normalize(addV), Vector2.Normalize(ship.velocity)) > 0.2 && ship.velocity.Length() > 50.0f)
                {
                    ship.rotationVelocity = -Vector2.Dot(Vector2.Normalize(addV), Vector2.Normalize(ship.velocity)) * 0.4f;
                    ship.velocity = Vector2.Normalize(ship.velocity) * 50;
                }
            }
            // Unlike doCollision, the shake is added on every call, even when no pixel overlapped.
            if (PLAYER.currentShip == ship)
            {
                PLAYER.shake += 50;
            }
        }

        //Static members
        public static Dictionary<string, List<ObstaclePoint>> ObstaclesData = new Dictionary<string,List<ObstaclePoint>>();
        /// <summary>
        /// Pending requests by name; ObstacleDataGenerationRequest.MakeNew adds one whose texture
        /// could not be read, and Generate removes it once its points are stored in ObstaclesData.
        /// </summary>
        public static Dictionary<string, ObstacleDataGenerationRequest> ObstacleDataGenerationRequests = new Dictionary<string,ObstacleDataGenerationRequest>();


    }
}
