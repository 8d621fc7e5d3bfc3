/*
 * Keeps an ordered list of colored Pearl items that orbits a center point, with each pearl placed
 * relative to the one before it. The current level's Pattern chooses the layout. The constructor
 * and AddNewPearl choose colors so that no more than two pearls in a row match. Each Update
 * rotates the chain, places the pearls, counts their colors and then calls explodePearls, which
 * drops runs of three or more. CheckCollision inserts a hit pearl into the list. Every pearl that
 * leaves the list is first handed to the pearlAssigner delegate.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Spacewar
{
    public class Chain : SpacewarSceneItem
    {
        /// <summary>
        /// Shared by every chain, so all color picks come from one random sequence.
        /// </summary>
        static Random random = new Random();

        private bool destroyed;
        public bool Destroyed
        {
            get { return destroyed; }
            set { destroyed = value; }
        }

        /// <summary>
        /// distance between the pearls
        /// </summary>
        float elementDistances;
        /// <summary>
        /// Rotation that Update accumulates from angleIncrement; it feeds each pearl's layout angle
        /// and, under patterns 2 to 4, the wave phase.
        /// </summary>
        public float angle;
        /// <summary>
        /// base angle of the chain
        /// </summary>
        public float startAngle;
        /// <summary>
        /// Pending turn of Position that Update eases out at 8% of the remainder per frame, so 0.5
        /// becomes 0.46; below one degree, Update applies the rest at once and the shift becomes
        /// exactly zero.
        /// </summary>
        public float currentStartAngleShift;
        protected Particles particles;
        protected float newRingAtTime;
        public float AngleIncrement
        {
            get { return angleIncrement; }
            set { angleIncrement = value; }
        }
        public float Angle
        {
            get { return angle; }
            set { angle = value; }
        }
        public float StartAngle
        {
            get { return startAngle; }
            set { startAngle = value; }
        }
        /// <summary>
        /// count of all pearls by color
        /// </summary>
        public int[] chainColorCount = new int[3];
        public bool[] blockedColors = new bool[3];
        /// <summary>
        /// Recomputed in each Update as the AND of every pearl's isExplodable, so it is true for an
        /// empty chain.
        /// </summary>
        public bool pearlsExplodable = true;
        /// <summary>
        /// Rotation per second; Update multiplies it by the frame's elapsed seconds.
        /// </summary>
        public float angleIncrement;
        /// <summary>
        /// The constructor sets it from the level Pattern (1: π/6, 2: π/7, 3 or 4: 2π/20, otherwise
        /// 0) and passes it to each new Pearl.
        /// </summary>
        private float offsetAngle = 0;
        /// <summary>
        /// Drift that Update adds to position while shrinking it by 70% of itself per second; drift
        /// continues only while Y is below -0.5, and otherwise Y is set to zero.
        /// </summary>
        public Vector3 offset;
        /// <summary>
        /// When true, Update uses the Pattern 0 layout whatever the level's pattern is.
        /// </summary>
        public bool captureDisplay = false;
        
        /// <summary>
        /// Called with each pearl that leaves the chain, just before its RemoveAt.
        /// </summary>
        private SpacewarSceneItem.pearlAssignDelegat pearlAssigner;

        /// <summary>
        /// Levels is indexed with GameLevel - 1, so GameLevel must be 1-based and in range. All
        /// seed pearls start at the same point, elementDistances toward center; Update then
        /// positions each one.
        /// </summary>
        public Chain(Game game, Vector3 position, float startAngle, int elementCount, float elementDistances, float angleIncrement, SpacewarSceneItem.pearlAssignDelegat pearlAssigner)
            : base(game)
        {
            this.startAngle = startAngle;
            this.elementDistances = elementDistances;
            this.angleIncrement = angleIncrement;
            this.position = position;
            this.pearlAssigner = pearlAssigner;
            newRingAtTime = 0;
            particles = new Particles(game);

            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 1)
            {
                offsetAngle = MathHelper.Pi / 6;
            }
            else if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 2)
            {
                offsetAngle = MathHelper.Pi / 7;
            }
            else if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 3 || SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 4)
            {
                offsetAngle = MathHelper.TwoPi / 20;
            }

            // Colors are redrawn until at most two in a row match: after two pearls of color 1, a
            // third 1 raises sameColorRow to 3 and is redrawn, while a 2 resets it to 1.
            int newColor = 0, oldColor = 0, sameColorRow = 0;
            for (int elementId = 0; elementId < elementCount; elementId++)
            {
                Vector3 v = (center - position);
                v.Normalize();
                do
                {
                    newColor = random.Next(3);
                    if (newColor != oldColor)
                    {
                        sameColorRow = 1;
                    }
                    else
                        sameColorRow++;
                } while (sameColorRow > 2);
                oldColor = newColor;
                Pearl e = new Pearl(game, position + Vector3.Multiply(v, elementDistances), newColor, elementDistances, offsetAngle);
                e.Paused = true;
                this.Add(e);
            }
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);

            // Elapsed seconds; at 1/60 s, an angleIncrement of 0.6 advances angle by 0.01.
            float timeDifference = (float)elapsedTime.Ticks / TimeSpan.TicksPerSecond;

            position = center + RotatePointOnZAxis(position, angleIncrement * timeDifference);
            angle += angleIncrement * timeDifference;

            if (offset != Vector3.Zero)
            {
                // Example: an offset.Y of -10 over 1/60 s moves position by about -0.117 and
                // leaves about -9.88.
                if (offset.Y > -0.5f)
                    offset.Y = 0;
                else
                {
                    position += offset * 0.7f * timeDifference;
                    offset = offset - offset * 0.7f * timeDifference;
                }
            }

            // Shift the pearl ring somewhere else ...
            if (Math.Abs(currentStartAngleShift) > 0)
            {
                if (Math.Abs(currentStartAngleShift) > Math.PI / 180)
                {
                    Position = RotatePointOnZAxis(Position, currentStartAngleShift * 0.08f);
                    currentStartAngleShift -= currentStartAngleShift * 0.08f;
                }
                else
                {
                    Position = RotatePointOnZAxis(Position, currentStartAngleShift);
                    currentStartAngleShift = 0;
                }
            }
            pearlsExplodable = true;

            // Each pearl is placed relative to the previous pearl, starting from the chain
            // position, so moving one pearl shifts every pearl after it.
            Vector3 oldPos = position;
            float addAngle = 0;

            chainColorCount[0] = 0;
            chainColorCount[1] = 0;
            chainColorCount[2] = 0;
            float addAngleM = 0;

            foreach (Pearl e in this)
            {
                if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 0 || captureDisplay)
                {
                    // The angles from each offset add up in addAngle, so each pearl turns by the
                    // sum of its own angle and all earlier ones, plus startAngle and angle.
                    addAngle += AngleFromVector(new Vector2(0 + e.currentOffset.X, 220 + e.currentOffset.Y), 0);

                    e.Position = oldPos + RotatePointOnZAxis(e.currentOffset, startAngle + angle + addAngle);
                    // Only X and Y are carried forward; oldPos keeps the chain's Z.
                    oldPos.X = e.Position.X;
                    oldPos.Y = e.Position.Y;
                }
                else
                {
                    // Running sum of currentAngle, so each later pearl lags further behind in
                    // phase.
                    addAngleM += e.currentAngle;

                    if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 1)
                    {
                        // This angle reduces to startAngle - 4·angle - addAngleM.
                        e.Position = oldPos + RotatePointOnZAxis(e.currentOffset, startAngle + angle - (angle * 5 + addAngleM));
                    }
                    else if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 2)
                    {
                        // C# % keeps the dividend's sign, so phase can be negative; negative
                        // values and values above π are folded, so 4 becomes 2π - (4 - π) ≈ 5.42.
                        float phase = ((Math.Abs(angle) * 4 - addAngleM) % (MathHelper.Pi * 2f));

                        if (phase > Math.PI || phase < 0)
                        {
                            phase = MathHelper.TwoPi - (phase - MathHelper.Pi);
                        }

                        // Offsets are scaled by |sin(phase)|, so spacing drops to zero where the
                        // sine crosses zero.
                        e.Position = oldPos + RotatePointOnZAxis(new Vector3(e.currentOffset.X * (float)Math.Abs(Math.Sin(phase)), e.currentOffset.Y * (float)Math.Abs(Math.Sin(phase)), e.currentOffset.Z), startAngle + angle + MathHelper.PiOver2 + phase);
                    }
                    else if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 3)
                    {
                        float phase = ((Math.Abs(angle) * 3 - addAngleM) % (MathHelper.Pi * 2f));

                        // Phases between 2π/3 and 4π/3 move up by 2π/3, and those above 4π/3 or
                        // below zero move down by 2π/3; 3 becomes about 5.09.
                        if (phase > MathHelper.TwoPi / 3f && phase < 2 * MathHelper.TwoPi / 3f)
                            phase = MathHelper.TwoPi / 3f + phase;
                        else if (phase > 2 * MathHelper.TwoPi / 3f || phase < 0)
                            phase = phase - MathHelper.TwoPi / 3f;

                        e.Position = oldPos + RotatePointOnZAxis(new Vector3(e.currentOffset.X * (float)Math.Abs(Math.Sin(phase * 1.5f)), e.currentOffset.Y * (float)Math.Abs(Math.Sin(phase * 1.5f)), e.currentOffset.Z), startAngle + angle + MathHelper.Pi + phase);
                    }
                    else if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 4)
                    {
                        // Taken modulo 4π, then three ranges are reflected; 7, which lies between
                        // 2π and 8π/3, becomes 2π/3 - (7 - 2π) ≈ 1.38.
                        float phase = ((Math.Abs(angle) * 3 - addAngleM) % (MathHelper.Pi * 4f));

                        if (phase > MathHelper.TwoPi / 3f && phase < 2 * MathHelper.TwoPi / 3f)
                            phase = 2 * MathHelper.TwoPi / 3f - (phase - MathHelper.TwoPi / 3f);
                        else if (phase > MathHelper.TwoPi && phase < 4 * MathHelper.TwoPi / 3f)
                            phase = MathHelper.TwoPi / 3f - (phase - MathHelper.TwoPi);
                        else if ((phase > 5 * MathHelper.TwoPi / 3f && phase < 2 * MathHelper.TwoPi) || phase < 0)
                            phase = MathHelper.TwoPi - (phase - 5 * MathHelper.TwoPi / 3f);

                        e.Position = oldPos + RotatePointOnZAxis(new Vector3(e.currentOffset.X * (float)Math.Abs(Math.Sin(phase * 1.5f)), e.currentOffset.Y * (float)Math.Abs(Math.Sin(phase * 1.5f)), e.currentOffset.Z), startAngle + angle + MathHelper.Pi + phase);
                    }
                    // Lowers Z by how far currentAngle falls short of offsetAngle: by 0 at a full
                    // step, 5 at half a step and 10 at zero.
                    e.position.Z -= 10 * (1 - e.currentAngle / e.offsetAngle);
                }

                pearlsExplodable &= e.isExplodable;
                chainColorCount[e.color]++;
            }
            // Runs after the color count, so chainColorCount still includes pearls that drop here.
            this.explodePearls();

            // With seven or more pearls, all explodable, the last three are shed. The loop walks
            // back from the end so lower indexes stay valid. In a ten-pearl chain, pearl 9 gets
            // velocity (-90, 45, 50) rotated by -startAngle.
            if (this.Count >= 7 && pearlsExplodable)
            {
                Sound.PlayCue(Sounds.Flee);

                int counter = this.Count;
                for (int i = counter - 1; i > counter - 4; i--)
                {
                    (this[i] as Pearl).attached = false;
                    (this[i] as Pearl).falling = true;
                    (this[i] as Pearl).Parent = null;
                    (this[i] as Pearl).noGravitiy = true;
                    (this[i] as Pearl).velocity = RotatePointOnZAxis(new Vector3(-10 * i, 5 * i, 50), -startAngle);

                    pearlAssigner((this[i] as Pearl));
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Avoids making a third same-colored pearl in a row, then places the new pearl at a fixed
        /// offset from the last pearl, or from position if the chain is empty.
        /// </summary>
        public void AddNewPearl()
        {
            int newColor = 0;
            do
            {
                newColor = random.Next(3);
            }
            while (this.Count > 1 && (this[this.Count - 1] as Pearl).color == (this[this.Count - 2] as Pearl).color && (this[this.Count - 1] as Pearl).color == newColor);

            // Reads the level's AngleIncrement, not this chain's field.
            Vector3 startP = new Vector3(300, 150, 100);
            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].AngleIncrement < 0)
                startP.X = -300;

            Pearl e;
            if (this.Count > 0)
            {
                e = new Pearl(game, (this[this.Count - 1] as Pearl).Position + startP, newColor, elementDistances, offsetAngle);
            }
            else
            {
                e = new Pearl(game, position + startP, newColor, elementDistances, offsetAngle);
            }
            e.Paused = true;
            e.currentOffset = startP;
            e.attached = true;
            // A non-explodable pearl breaks exploding runs and keeps pearlsExplodable false, which
            // stops the shed-three rule while it stays that way.
            e.isExplodable = false;
            this.Add(e);
        }

        /// <summary>
        /// Makes one pass over same-colored runs; a run of three or more is removed only if every
        /// pearl in it is explodable, and removal goes from the highest index down.
        /// </summary>
        public void explodePearls()
        {
            // With lastColor 0 and lastCount 0, a leading color-0 pearl just starts the first run.
            int lastColor = 0, lastCount = 0;
            int i = 0, count = this.Count;

            bool exp = true;
            for (; i < count; i++)
            {
                if ((this[i] as Pearl).color == lastColor)
                {
                    lastCount++;
                    exp &= (this[i] as Pearl).isExplodable;
                }
                else
                {
                    if (lastCount >= 3)
                    {
                        if (exp)
                        {
                            for (int j = 0; j < lastCount; j++)
                            {
                                (this[i - j - 1] as Pearl).attached = false;
                                (this[i - j - 1] as Pearl).falling = true;
                                (this[i - j - 1] as Pearl).fallingSoundDelay = j;
                                (this[i - j - 1] as Pearl).Parent = null;
                                pearlAssigner((this[i - j - 1] as Pearl));
                                this.RemoveAt(i - j - 1);
                            }
                            // Moves i back to the pearl that ended the run. For colors 0 1 1 1 2,
                            // at i=4 pearls 3, 2 and 1 go, i becomes 1 and count becomes 2.
                            i -= lastCount;
                            count -= lastCount;

                            // That pearl gets a gap lastCount steps wide and is made
                            // non-explodable, so its run cannot drop in this same pass.
                            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern > 0)
                            {
                                (this[i] as Pearl).currentAngle = (this[i] as Pearl).offsetAngle * lastCount;
                            }
                            else
                            {
                                (this[i] as Pearl).currentOffset = Vector3.Multiply((this[i] as Pearl).offset, lastCount);
                            }
                            (this[i] as Pearl).isExplodable = false;
                        }
                    }

                    lastColor = (this[i] as Pearl).color;
                    lastCount = 1;
                    exp = (this[i] as Pearl).isExplodable;
                }
            }

            // The loop leaves i equal to count, so this moves it to the last index to handle a
            // trailing run; on an empty chain lastCount is 0 and nothing happens.
            i -= 1;
            if (lastCount >= 3)
            {
                if (exp) 
                {
                    for (int j = 0; j < lastCount; j++)
                    {
                        (this[i - j] as Pearl).attached = false;
                        (this[i - j] as Pearl).falling = true;
                        (this[i - j] as Pearl).fallingSoundDelay = j;
                        (this[i - j] as Pearl).Parent = null;
                        pearlAssigner((this[i - j] as Pearl));
                        this.RemoveAt(i - j);
                    }
                }
            }
        }

        /// <summary>
        /// This method should only be called if there is a collision
        /// detected. It tries to attach the given pearl to
        /// the chain if there is a collision. Of course you can call it
        /// with every pearl but you have to be aware of that this
        /// function also applies forces for the behaviour of the "plopping"
        /// of the new pearl down the chain.
        /// </summary>
        public bool CheckCollision(Pearl input)
        {
            int i = 0, count = this.Count;

            for (int j = 0; j < count; j++)
            {
                Pearl e;
                // With a magneticPearl set, only that pearl is tested: j jumps to its index and
                // count is set so the loop stops after it. If the pearl has moved, the link is
                // cleared and false is returned.
                if (input.magneticPearl == null)
                {
                    e = (Pearl)this[j];
                }
                else if (this.Count > input.magneticPearlIndex && input.magneticPearl == (Pearl)this[input.magneticPearlIndex])
                {
                    e = input.magneticPearl;
                    j = input.magneticPearlIndex;
                    count = input.magneticPearlIndex;
                }
                else
                {
                    input.magneticPearl = null;
                    input.magneticChainIndex = -1;
                    input.magneticPearlIndex = -1;

                    return false;
                }

                // The overlap test uses only X and Y, and attacheNow skips the test.
                if (input.attacheNow || ((new Vector2(e.position.X, e.position.Y) - new Vector2(input.Position.X, input.Position.Y)).Length() < e.radius + input.radius))
                {
                    Sound.PlayCue(Sounds.Boing);

                    i = j;

                    input.Velocity = new Vector3(0, 0, 0);
                    input.Acceleration = new Vector3(0, 0, 0);

                    // Distance from the world origin picks the side: the input goes after the hit
                    // pearl if that pearl is farther out, and before it otherwise.
                    if (e.Position.Length() > input.Position.Length())
                    {
                        input.currentOffset = input.Position - e.Position;
                        this.Insert(i + 1, input);
                    }
                    else
                    {
                        if (i > 0)
                        {
                            input.currentOffset = input.Position - ((Pearl)(this[i - 1])).Position;
                        }
                        else
                        {
                            // The first pearl has no predecessor, so its own offset is stretched
                            // 1.6 times to make room.
                            input.currentOffset = input.Position - ((Pearl)(this[0])).Position;
                            ((Pearl)(this[0])).currentOffset = Vector3.Multiply(((Pearl)(this[0])).offset, 1.6f); 
                        }

                        this.Insert(i, input);
                    }

                    // Removes the chain's current rotation, since Update rotates offsets by
                    // startAngle + angle.
                    input.currentOffset = RotatePointOnZAxis(input.currentOffset, -startAngle - angle);

                    // Under a pattern, the input restarts at its default offset with currentAngle
                    // 0, so Update lowers it by the full 10 in Z.
                    if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern > 0)
                    {
                        input.currentOffset = input.offset;
                        input.currentAngle = 0;
                    }

                    input.attached = true;
                    input.attacheNow = false;
                    // Returns on the first hit, so each call inserts at most one pearl.
                    return true;
                }
            }
            return false;
        }
    }
}
