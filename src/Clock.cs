/*
 * Runs one level of a pearl-chain game as a scene item that keeps its children in a fixed order:
 * the ring of Chain objects, the player ship, a small display chain of captured pearls and, from
 * firstPearlIndex on, loose pearls in flight. Each Update reads any of four gamepads. A press can
 * make the ship pull the aimed pearl out of the nearest chain, shoot its held pearl back, or
 * rotate chain tails with RingShift. It then tests loose pearls against the border, the chains and
 * the ship. Chains that empty once every pearl exists are deleted and later respawned, and
 * RearrangeChains re-spaces the ring each time. Timers add pearls, flip turning direction and
 * start flight sounds, while level values come from GameSettings.Levels[GameLevel - 1] and the
 * static assignablePearls and angleIncrement are shared by all instances.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Spacewar
{
    /// <summary>
    /// Chaos: Chains are removed if completely destroyed, new ones 
    /// are added at random places. If a chain gets removed, the other chains start
    /// to expand their angle, so the free space is filled 
    /// </summary>
    public class Clock : SpacewarSceneItem
    {
        /// <summary>
        /// Pearls handed over through the AssignPearl callback that each Chain receives; Update
        /// moves every entry into this clock's children, oldest first, and empties the list. Being
        /// static, it is shared by every Clock instance.
        /// </summary>
        public  static List<Pearl> assignablePearls = new List<Pearl> ();
        private bool destroyed = false;
        public bool Destroyed
        {
            set { destroyed = value; }
            get { return destroyed; }
        }

      

        protected Projectiles bullets;
        protected Particles particles;
        public Ship ship1;

        /// <summary>
        /// Number of live chains, which occupy children 0 to chainCount - 1; it drops when an
        /// emptied chain is removed and rises when one is respawned, and every index loop over
        /// chains relies on it matching the list.
        /// </summary>
        private int chainCount;
        /// <summary>
        /// Child index where loose pearls begin, set to Count right after the captured-pearl chain
        /// is added; it moves with chainCount because chains sit before it, and CheckCollision and
        /// the magnetic index fixups scan from here.
        /// </summary>
        private int firstPearlIndex;
        private static Random random = new Random();


        /// <summary>
        /// Pearls per colour across all chains, rebuilt from each chain's chainColorCount every
        /// Update; a colour at zero gets blocked, and all three at zero ends the level.
        /// </summary>
        public int[] clockColorCount = new int[3] { 0, 0, 0 };
        /// <summary>
        /// Whether each of the three colours is currently blocked; kept so the chains' own
        /// blockedColors arrays are only rewritten when a colour's state changes.
        /// </summary>
        public bool[] blockedColors = new bool[3] { false, false, false };

        /// <summary>
        /// Set each Update to whether all three colour counts are zero; once true, the
        /// captured-pearl display slides away.
        /// </summary>
        public bool levelEnded = false;
        /// <summary>
        /// Recomputed each Update from deletedPearls against maxNumberPearls and the level's
        /// WinRatio.
        /// </summary>
        public bool levelWon = false;
        /// <summary>
        /// Length of the longest chain, recomputed in the chain pass of Update.
        /// </summary>
        private int maxChainLength;
        /// <summary>
        /// Ratio of chainOffset.Z to a horizontal distance. The constructor starts it at Z / Y,
        /// each Update recomputes it from the ship's distance from the origin and copies it to
        /// ship1, and a missed tongue shot uses it to size ship1.lengthScale.
        /// </summary>
        public float inclinedShotFactor;
        /// <summary>
        /// Radius the aim is read from: chainOffset.Y minus this, divided by elementDistances,
        /// gives the aimed index on pattern 0, and on other patterns it places the point whose
        /// nearest pearl is taken. It is not assigned in this class.
        /// </summary>
        public float aimCircleRadius;
        /// <summary>
        /// Offset from center to a chain's base before rotation about Z; its Y and Z depend on the
        /// level pattern.
        /// </summary>
        public Vector3 chainOffset;

        /// <summary>
        /// Game time in seconds when the next pearl is added; zero means not yet scheduled, and the
        /// first Update sets it five seconds ahead.
        /// </summary>
        private float newPearlAddedAtTime = 0;
        /// <summary>
        /// Pearls created so far, including each chain's starting pearls; compared with
        /// maxNumberPearls to stop spawning and to allow chain removal, and used to work out how
        /// many pearls remain on the clock.
        /// </summary>
        public int numberPearlsCreated = 0;

        /// <summary>
        /// Pearls the tongue has pulled out or the ship has caught, less those it spits out again.
        /// </summary>
        public int caughtPearls = 0;
        /// <summary>
        /// Loose pearls that crossed the border in CheckCollision; drives levelWon and the count of
        /// pearls left on the clock.
        /// </summary>
        public int deletedPearls = 0;

        /// <summary>
        /// Display chain at a fixed position that collects captured pearls; its Count is part of
        /// the pearls-on-clock sum.
        /// </summary>
        private Chain capturedPearls;

        /// <summary>
        /// A value of zero means unscheduled. Times here and elsewhere are in seconds of game time.
        /// </summary>
        private float directionChangAtTime = 0;

        /// <summary>
        /// Indices of removed chains waiting to be respawned, newest first and capped at the
        /// level's RespawnChainsInARow; the respawn step always takes index 0.
        /// </summary>
        private List<int> removedChainIndex = new List<int>();
        /// <summary>
        /// Game time in seconds after which the next chain from removedChainIndex may be respawned.
        /// </summary>
        private float addChainAtTime = 0;

        /// <summary>
        /// Flight sound cues started so far; CapturePearl and CheckCollision stop the cue whose
        /// index equals the number of pearls still on the clock once fewer than six remain.
        /// </summary>
        private List<Cue> backgroundFlies = new List<Cue>();
        /// <summary>
        /// Start times of flight sounds not yet played, in ascending order; pending plus started
        /// cues are kept to at most six.
        /// </summary>
        private List<float> flightDelay = new List<float>();

        /// <summary>
        /// Callback passed to every Chain so a chain can hand a pearl to the clock; the pearl is
        /// only queued here and joins the children at the start of the next Update.
        /// </summary>
        public static void AssignPearl (Pearl assignablePearl) {
           assignablePearls.Add (assignablePearl);

        }
        /// <summary>
        /// Spacing between pearls in a chain, overwritten by the constructor for patterns 1 to 4
        /// and kept at 22 otherwise; also the divisor that turns the aim radius into a pearl index.
        /// </summary>
        public float elementDistances = 22;

        /// <summary>
        /// Limit on pearls created; starts from the level's MaxNumberOfFlies and rises by
        /// RespawnChainFlyCount for every respawned chain.
        /// </summary>
        public int maxNumberPearls = 60;
        /// <summary>
        /// Turning step given to every chain; the constructor sets it from the level and direction
        /// changes negate it. Being static, a new Clock overwrites the value any other instance
        /// sees.
        /// </summary>
        public static float angleIncrement = 0.3f;
        /// <summary>
        /// Cross product of 2 vectors
        /// </summary>
        /// <param name="A">First vector A</param>
        /// <param name="B">Second vector B</param>
        /// <returns>Returns the normal vector A Kreuz B</returns>

        public Vector3 CrossProduct(Vector3 A, Vector3 B)
        {

            // Right-handed cross product: A = (1,0,0) and B = (0,1,0) give (0,0,1), and swapping A
            // and B gives (0,0,-1).
            Vector3 normal = new Vector3(0, 0, 0);

            normal.X = A.Y * B.Z - A.Z * B.Y;
            normal.Y = A.Z * B.X - A.X * B.Z;
            normal.Z = A.X * B.Y - A.Y * B.X;

            return normal;

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Spacewar.Clock"/> class.
        /// </summary>
        /// <param name="game">The current game</param>
        /// <param name="position">The clock center position</param>
        public Clock(Game game, Vector3 position)
            : base(game)
        {
            levelEnded = false;
            levelWon = false;

           
            // The pattern picks the chain offset and pearl spacing: 1 gives Y 160 with spacing 40,
            // 2 gives Y 160 with 55, 3 and 4 give Y 170 with 60, and anything else Y 220 with the
            // field's default spacing of 22; Z is 70 in every case.
            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 1)
            {
                chainOffset = new Vector3(0f, 160f, 70f);
                elementDistances = 40f;
            }
            else if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 2)
            {
                chainOffset = new Vector3(0f, 160f, 70f);
                elementDistances = 55f;
            }
            else if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 3 || SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 4)
            {
                chainOffset = new Vector3(0f, 170f, 70f);
                elementDistances = 60f;
            }
            else
            {
                chainOffset = new Vector3(0f, 220f, 70f);
            }

            // For pattern 1 this starts at 70 / 160 = 0.4375; Update replaces it before any aiming
            // uses it.
            inclinedShotFactor = chainOffset.Z / chainOffset.Y;

            chainCount = SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].ChainCount;

            // 6.28318 is a full turn in radians, so chains are spaced evenly; with four chains
            // each step is about 1.5708 and the chains start at 0, 1.5708, 3.1416 and 4.7124.
            float startAngle = 6.28318f / chainCount;

            caughtPearls = 0;
            deletedPearls = 0;

            removedChainIndex = new List<int>();

            backgroundFlies = new List<Cue>();
            flightDelay = new List<float>();

            maxNumberPearls = SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].MaxNumberOfFlies;

            angleIncrement = SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].AngleIncrement;

            // Chains are added first so they occupy children 0 to chainCount - 1, which every
            // later cast of this[i] to Chain relies on; each is placed by rotating chainOffset
            // about Z by its start angle.
            for (int i = 0; i < chainCount; i++)
            {
                Vector3 chainPosition = center + RotatePointOnZAxis(chainOffset, i * startAngle);
                this.Add(new Chain(game, chainPosition, i * startAngle, SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].StartFlyCountPerChain, elementDistances, angleIncrement, AssignPearl));

                // Starting pearls count as created, so the spawn limit and the pearls-on-clock
                // figure include them.
                numberPearlsCreated += SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].StartFlyCountPerChain;
            }


            particles = new Particles(game);


            ship1 = SpacewarGame.ship1;
            // The ship starts turned by 180 degrees about Z and receives one angle per chain in
            // the same order, so the ship's chain index i refers to child i.
            ship1.rotation = new Vector3(0, 0, MathHelper.ToRadians(180));
            for (int i = 0; i < chainCount; i++)
            {
                ship1.AddChainAngle(i * startAngle);
            }

            this.Add(ship1);

            // The captured-pearl display is an empty chain at a fixed position with zero turning
            // step; it is added after the ship and before any loose pearl.
            capturedPearls = new Chain(game, new Vector3(190f, -150f, -400f), 0f, 0, elementDistances, 0f, AssignPearl);
            capturedPearls.captureDisplay = true;

            this.Add(capturedPearls);
            // Everything added from now on, such as pearls handed over by chains or pulled out by
            // the tongue, lands at or after this index.
            firstPearlIndex = this.Count;
        }

        public void DeleteAllPearls()
        {
            // Clears every live chain and then the captured-pearl display; loose pearls and the
            // counters are left as they are.
            for (int i = 0; i < chainCount; i++)
            {
                ((Chain)this[i]).Clear();
            }

            capturedPearls.Clear();
        }

        /// <summary>
        /// Tests a pearl against a line from the ship along normal, with n4 as the plane constant
        /// for normal. A pearl whose plane value is not positive gives -1. Otherwise t comes from
        /// the strictly largest component of normal, and d is the pearl's distance from ship + t *
        /// normal. With the ship at the origin, normal (0,1,0), n4 0 and a pearl at (5,100,0), t is
        /// 100 and d is 5, so about 100.12, the ship-to-pearl distance, is returned.
        /// </summary>
        private float LineHittingPearl(Pearl currentPearl, Vector3 normal, float n4, bool returnLinePearlDistance)
        {
            float inEbene = currentPearl.Position.X * normal.X + currentPearl.Position.Y * normal.Y + currentPearl.Position.Z * normal.Z + n4;

            if (inEbene > 0)
            {

                float t = 0;

                // t is the step along normal that reaches the pearl's coordinate on normal's
                // largest axis; dividing by the largest component keeps the divisor away from
                // small values.
                if (Math.Abs(normal.Y) > Math.Abs(normal.X) && Math.Abs(normal.Y) > Math.Abs(normal.Z))
                {
                    t = (currentPearl.Position.Y - ship1.Position.Y) / normal.Y;
                }
                else if (Math.Abs(normal.X) > Math.Abs(normal.Y) && Math.Abs(normal.X) > Math.Abs(normal.Z))
                {
                    t = (currentPearl.Position.X - ship1.Position.X) / normal.X;
                }
                else if (Math.Abs(normal.Z) > Math.Abs(normal.X) && Math.Abs(normal.Z) > Math.Abs(normal.Y))
                {
                    t = (currentPearl.Position.Z - ship1.Position.Z) / normal.Z;
                }

                // A zero t, from a tie for the largest component or from the pearl sharing the
                // ship's coordinate on that axis, falls through to -1.
                if (t != 0)
                {

                    Vector3 SchnittPunkt = currentPearl.Position - (ship1.Position + t * normal);
                    float d = SchnittPunkt.Length();

                    Vector3 distance = ship1.Position - currentPearl.Position;

                    // Without returnLinePearlDistance only a pearl within 17 of the line counts,
                    // and the result is its straight distance from the ship rather than from the
                    // line; with the flag, d is returned whatever its size.
                    if (d < 17 && !returnLinePearlDistance)    // if within distance
                    {
                        return distance.Length();
                    }
                    else if (returnLinePearlDistance)
                    {
                        return d;
                    }
                }
            }

            return -1;


        }

        /// <summary>
        /// Moves a pearl from the clock's children into the captured-pearl display: it is silenced,
        /// shrunk to a fifth, stacked 16 apart, made non-explodable and drawn without the view
        /// matrix. Removing it from this clock shifts every later child down by one.
        /// </summary>
        public void CapturePearl(Pearl capturedPearl)
        {
            Sound.PlayCue(Sounds.Swallow);
            capturedPearl.Silence();

            capturedPearl.offset = new Vector3(0f, 16f, 0f);
            capturedPearl.currentOffset = new Vector3(0f, 16f, 0f);
            capturedPearl.Scale = new Vector3(0.2f, 0.2f, 0.2f);
            capturedPearl.isExplodable = false;
            ((EvolvedShape)capturedPearl.ShapeItem).turnoffViewMatrix = true;
            capturedPearls.Add(capturedPearl);

            this.Remove(capturedPearl);

            // Past 18 pearls the display's offset.Y drops by 16 per capture, so the 19th capture
            // lowers it by 16 and the 20th by 32.
            if (capturedPearls.Count > 18)
            {
                capturedPearls.offset.Y -= 16f;

            }

            // Pearls still on the clock are the created ones less those lost over the border and
            // those captured; with 30 created, 20 deleted and 5 captured that is 5, so the flight
            // cue at index 5 is stopped, one cue per pearl as the count falls below six.
            int numberPearlsOnClock = numberPearlsCreated - this.deletedPearls - this.capturedPearls.Count;

            if (numberPearlsOnClock < 6)
            {
                Sound.Stop(this.backgroundFlies[numberPearlsOnClock]);
            }
        }

        /// <summary>
        /// Stops every flight cue started so far; the list itself is kept.
        /// </summary>
        public void Silence()
        {
            foreach (Cue cue in this.backgroundFlies)
            {
                Sound.Stop(cue);
            }
        }

        /// <summary>
        /// Updates the clock logic
        /// </summary>
        /// <param name="time">Game time</param>
        /// <param name="elapsedTime">Time elapsed since last update</param>
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
            // scale is the ship's distance from the origin measured in units of 1.5 of the ship's
            // pearl spacing; at exactly that distance it is 1, nearer it is below 1.
            float scale = ship1.Position.Length() / (ship1.elementDistances * 1.5f);
            // On pattern 0 the divisor blends the ship's own distance with eight pearl spacings by
            // scale; with Y 220, spacing 22 and scale 0 it is 220 - 176 = 44, giving 70 / 44 ≈
            // 1.59. Other patterns blend spacing + 60 and spacing + 25 and subtract the ship's
            // reach instead.
            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 0)
            {
                inclinedShotFactor = chainOffset.Z / (chainOffset.Y - (scale * ship1.Position.Length() + (1 - scale) * 8 * elementDistances)); // for elements of equal size
            }
            else
            {
                float pairoffset = chainOffset.Y - (1 - scale) * (this.elementDistances + 60) + scale * (this.elementDistances + 25);

                inclinedShotFactor = chainOffset.Z / (pairoffset - scale * ship1.elementDistances * 1.5f);

            }

            // ship1 reads this same factor for the rest of the frame.
            ship1.inclinedShotFactor = this.inclinedShotFactor;

            //now we call the assignable pearls
            while (assignablePearls.Count > 0) {
                // Queued pearls join the children here, after the chains, ship and display, so
                // they are handled as loose pearls from firstPearlIndex on.
                this.Add(assignablePearls[0]);
                assignablePearls.Remove(assignablePearls[0]);
            }

            // While fewer delays are pending than pearls exist, another start time is appended, up
            // to one second after the previous one, or after now for the first; scheduling stops
            // once pending plus started cues reach six.
            while (this.numberPearlsCreated > this.flightDelay.Count)
            {


                if (this.flightDelay.Count + this.backgroundFlies.Count >= 6)
                {                   break;                }

                if (this.flightDelay.Count == 0)
                {
                    this.flightDelay.Add((float)time.TotalSeconds + (float)(random.NextDouble()));
                }
                else
                {
                    this.flightDelay.Add(this.flightDelay[this.flightDelay.Count - 1] + (float)(random.NextDouble()));
                }
            }

            // Each delay whose time has passed is removed in order and becomes a playing flight
            // cue, which backgroundFlies keeps so it can be stopped later.
            while (this.flightDelay.Count > 0 && (float)time.TotalSeconds > this.flightDelay[0])
            {

                this.flightDelay.RemoveAt(0);
                this.backgroundFlies.Add(Sound.Play(Sounds.Flying));
            }

            Vector3 normal = RotatePointOnZAxis(new Vector3(0, 1, this.inclinedShotFactor), ship1.Rotation.Z);
            normal.Normalize();

            // Pushes each chain's total angle, start angle plus current rotation, to the ship at
            // the same index.
            for (int i = 0; i < chainCount; i++)
            {
                ship1.SetChainAngle(((Chain)this[i]).startAngle + ((Chain)this[i]).Angle, i);
            }

           
            // When all pearls are created and the held pearl's colour has fewer than two pearls
            // left on the clock, a held pearl that has settled at its offset goes straight to the
            // captured display instead of staying as ammunition.
            if (ship1.pearlAmmo != null && this.clockColorCount[ship1.pearlAmmo.color] < 2 && this.numberPearlsCreated == this.maxNumberPearls && ship1.pearlAmmo.currentOffset == ship1.pearlAmmo.offset){

                    CapturePearl(ship1.pearlAmmo);
                    ship1.pearlAmmo = null;
                
            }

            


            // A press of A on any of the four pads shoots: a held pearl is sent back into a chain,
            // otherwise the tongue tries to pull one out.
            if (XInputHelper.GamePads[0].APressed || XInputHelper.GamePads[1].APressed || XInputHelper.GamePads[2].APressed || XInputHelper.GamePads[3].APressed)
            {


                if (ship1.pearlAmmo != null)
                {
                    // Finds the nearest and second-nearest chains by the angle between the ship's
                    // Z rotation and each chain's direction, folded into 0..π; both start at π, so
                    // a chain exactly opposite is never picked. A new nearest demotes the old one
                    // to second: differences of 0.3, 1.2 and 0.1 end with the third chain nearest
                    // and the first second.
                    float AngleMin = (float)Math.PI;
                    float AngleSecondMin = (float)Math.PI;

                    int minAngleChainIndex = -1;
                    int secondAngleChainIndex = -1;
                    //if transport pearl, shoot it back into the chain

                    for (int i = 0; i < chainCount; i++)
                    {
                        float angle = Math.Abs(ship1.rotation.Z - AngleFromVector(new Vector2(((Chain)this[i]).Position.X, ((Chain)this[i]).Position.Y), 0));
                        if (angle > (float)Math.PI)
                        {
                            angle = (float)(2.0 * (float)Math.PI - angle);
                        }

                        if (angle < AngleSecondMin)
                        {
                            if (angle < AngleMin)
                            {
                                AngleSecondMin = AngleMin;
                                secondAngleChainIndex = minAngleChainIndex;
                                AngleMin = angle;
                                minAngleChainIndex = i;

                            }
                            else
                            {
                                AngleSecondMin = angle;
                                secondAngleChainIndex = i;
                            }
                        }
                    }

                    if (minAngleChainIndex != -1 && ((Chain)this[minAngleChainIndex]).Count > 0)
                    {
                        int count = -1;
                        Pearl result = null;

                        if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 0)
                        {
                            // On pattern 0 the aim is a position along the chain: with Y 220,
                            // aimCircleRadius 110 and spacing 22 the rounded quotient is 5,
                            // lowered to index 4 and clamped to the chain's last pearl. A negative
                            // quotient leaves result null and nothing is shot.
                            count = (int)Math.Round((chainOffset.Y - aimCircleRadius) / elementDistances);


                            if (count >= 0)
                            {


                                if (count > 0)
                                {
                                    count -= 1;

                                }
                                if (count >= ((Chain)this[minAngleChainIndex]).Count && ((Chain)this[minAngleChainIndex]).Count > 0)
                                {
                                    count = ((Chain)this[minAngleChainIndex]).Count - 1;
                                }

                                result = (Pearl)(((Chain)this[minAngleChainIndex])[count]);

                                // A pearl whose current offset is more than 20 longer than its
                                // rest offset is passed over for the one before it, unless it is
                                // the first.
                                if (result.currentOffset.Length() > result.offset.Length() + 20)
                                {
                                    if (count > 0)
                                    {
                                        count--;
                                        result = (Pearl)(((Chain)this[minAngleChainIndex])[count]);
                                    }
                                }

                            }
                        }
                        else
                        {
                            // On other patterns the aim point at aimCircleRadius, rotated with the
                            // ship and with Z ignored, is compared with every pearl of the nearest
                            // and second-nearest chains; the closest wins and may switch
                            // minAngleChainIndex to the second chain. Without a second chain the
                            // nearest is scanned twice, which changes nothing, and no distance
                            // limit applies here.
                            float minDistance = 1000;
                            Vector3 compareCenter = RotatePointOnZAxis(new Vector3(0, aimCircleRadius, 70), ship1.rotation.Z);
                            for ( int t = 0;  t < 2; t++)
                            {
                                int iChain = 0;
                                if (t == 1 && secondAngleChainIndex != -1)
                                {
                                    iChain = secondAngleChainIndex;
                                }
                                else
                                {
                                    iChain = minAngleChainIndex;
                                }

                                for (int j = 0; j < ((Chain)this[iChain]).Count; j++)
                                {
                                    Vector3 cpCenter = ((Pearl)((Chain)this[iChain])[j]).position;
                                    Vector3 difference = cpCenter - new Vector3(compareCenter.X, compareCenter.Y, 0);
                                    float distance = difference.Length();
                                    if (distance < minDistance)
                                    {
                                        minDistance = distance;
                                        count = j;
                                        minAngleChainIndex = iChain;
                                    }
                                }
                            }
                            if (count > -1)
                            {
                                result = (Pearl)(((Chain)this[minAngleChainIndex])[count]);
                            }
                        }

                        if (result != null)
                        {
                            // ShootPearl gets the chain and index of the aimed pearl along with
                            // the spacing.
                            ship1.ShootPearl(result, minAngleChainIndex, count, this.elementDistances);
                        }
                    }
                    else
                    {
                        // With no chain found or an empty nearest chain, ShootPearl is still
                        // called, with null and -1 indices.
                        ship1.ShootPearl(null, -1, -1, this.elementDistances);
                    }
                }
                else
                {
                    // The tongue cue plays at once, whether or not the tongue reaches a pearl.
                    Sound.PlayCue(Sounds.ShootTongue);
                    //if thongue is free, shoot it out

                    Pearl firstPearl = null;
                    Pearl secondPearl = null;
                    int minAngleChainIndex = -1;
                    int secondMinAngleChainIndex = -1;
                    int maxIndex = -1;

                    float AngleMin = (float)Math.PI;
                    float AngleSecondMin = (float)Math.PI;

                    // Same two-nearest search as for a held pearl, kept in separate locals.
                    for (int i = 0; i < chainCount; i++)
                    {
                        float angle = Math.Abs(ship1.rotation.Z - AngleFromVector(new Vector2(((Chain)this[i]).Position.X, ((Chain)this[i]).Position.Y), 0));
                        if (angle > (float)Math.PI)
                        {
                            angle = (float)(2 * Math.PI - angle);
                        }

                        if (angle < AngleSecondMin)
                        {

                            if (angle < AngleMin)
                            {

                                AngleSecondMin = AngleMin;
                                secondMinAngleChainIndex = minAngleChainIndex;

                                AngleMin = angle;
                                minAngleChainIndex = i;

                            }
                            else
                            {
                                AngleSecondMin = angle;
                                secondMinAngleChainIndex = i;
                            }

                        }

                    }


                    if (minAngleChainIndex > -1 && ((Chain)this[minAngleChainIndex]).Count > 0)
                    {
                        //check whether neighbors are close, as well and pick the closest element
                        if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 0)
                        {
                            // Pattern 0 needs the nearest chain within π/12 of the ship's heading;
                            // the index comes from the aim radius as for a held pearl but must lie
                            // between 0 and Count + 1 before clamping, otherwise nothing is taken.
                            if (Math.Abs(AngleMin) < Math.PI / 12)
                            {

                                maxIndex = (int)Math.Round((chainOffset.Y - aimCircleRadius) / elementDistances);
                                if (maxIndex <= ((Chain)this[minAngleChainIndex]).Count + 1 && maxIndex >= 0)
                                {
                                    if (maxIndex > 0)
                                    {
                                        maxIndex -= 1;
                                    }
                                    if (maxIndex >= ((Chain)this[minAngleChainIndex]).Count && ((Chain)this[minAngleChainIndex]).Count > 0)
                                    {
                                        maxIndex = ((Chain)this[minAngleChainIndex]).Count - 1;
                                    }
                                    firstPearl = (Pearl)(((Chain)this[minAngleChainIndex])[maxIndex]);

                                    // A pearl more than 20 past its rest offset is skipped for the
                                    // one before it; at index 0 there is nothing before, so the
                                    // tongue misses.
                                    if (firstPearl.currentOffset.Length() > firstPearl.offset.Length() + 20)
                                    {
                                        if (maxIndex > 0)
                                        {
                                            maxIndex--;
                                            firstPearl = (Pearl)(((Chain)this[minAngleChainIndex])[maxIndex]);
                                        }
                                        else
                                        {
                                            maxIndex = -1;
                                            firstPearl = null;
                                        }
                                    }
                                }
                                else
                                {
                                    maxIndex = -1;
                                }
                            }
                        }
                        else
                        {
                            float minDistance = 1000;
                            Vector3 compareCenter = RotatePointOnZAxis(new Vector3(0, aimCircleRadius, 70), ship1.rotation.Z);
                            for (int t = 0; t < 2; t++)
                            {
                                int iChain = 0;
                                if (t == 1 && secondMinAngleChainIndex != -1)
                                {
                                    iChain = secondMinAngleChainIndex;
                                }
                                else
                                {
                                    iChain = minAngleChainIndex;
                                }

                                for (int j = 0; j < ((Chain)this[iChain]).Count; j++)
                                {
                                    Vector3 cpCenter = ((Pearl)((Chain)this[iChain])[j]).position;
                                    Vector3 difference = cpCenter - new Vector3(compareCenter.X, compareCenter.Y, 0);
                                    float distance = difference.Length();
                                    if (distance < minDistance)
                                    {
                                        minDistance = distance;
                                        maxIndex = j;
                                        minAngleChainIndex = iChain;
                                    }
                                }
                            }
                            // Unlike a shot back, the nearest pearl must lie within 40 of the aim
                            // point, otherwise the tongue misses.
                            if (minDistance > 40)
                            {
                                maxIndex = -1;
                            }
                            if (maxIndex > -1)
                            {
                                firstPearl = (Pearl)(((Chain)this[minAngleChainIndex])[maxIndex]);
                            }
                        }

                        // The pearl behind the taken one, if any, becomes secondPearl.
                        if (((Chain)this[minAngleChainIndex]).Count - 1 > maxIndex && maxIndex > -1)
                        {
                            secondPearl = (Pearl)(((Chain)this[minAngleChainIndex])[maxIndex + 1]);
                        }

                       
                    }

                    if (maxIndex > -1)
                    {
                        //if already a pearl in clock behind firstPearl then units to transport is higher than 1
                        //this info is transfered to the thongue so that the chain moves faster during collecting the pearl

                        if (secondPearl != null)
                        {
                            // The follower adds the taken pearl's current angle (patterns above 0)
                            // or current offset (pattern 0) to its own, so the displacement the
                            // taken pearl still had carries over to the pearl that replaces it,
                            // and the follower is made non-explodable.
                            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern > 0)
                            {
                                secondPearl.currentAngle += ((Pearl)((Chain)this[minAngleChainIndex])[maxIndex]).currentAngle;
                            }
                            else
                            {
                                secondPearl.currentOffset += ((Pearl)((Chain)this[minAngleChainIndex])[maxIndex]).currentOffset;
                                    
                            }
                            secondPearl.isExplodable = false;

                        }
                        
                        // The pearl's parent link is cleared and it is added to this clock before
                        // the chain removes it, so from here on it is a loose pearl held as the
                        // ship's ammunition.
                        firstPearl.Parent = null;

                        this.Add(firstPearl);

                        ship1.pearlAmmo = firstPearl;
                        // Its offset becomes its position relative to the ship, rotated back by
                        // the ship's Z rotation into the ship's own frame; magnetic targeting,
                        // gravity and falling flags are reset.
                        ship1.pearlAmmo.currentOffset = RotatePointOnZAxis(ship1.pearlAmmo.Position - ship1.Position, -ship1.rotation.Z);
                        ship1.pearlAmmo.noGravitiy = false;
                        ship1.pearlAmmo.magneticPearl = null;
                        ship1.pearlAmmo.magneticChainIndex = -1;
                        ship1.pearlAmmo.falling = false;


                        // A catch counts toward caughtPearls and triggers a short vibration.
                        caughtPearls++;
                        ship1.SetVibration(0.4f, 0f, 0.11f);
                        ((Chain)(this[minAngleChainIndex])).Remove(firstPearl);
                    }
                    else
                    {
                        // On a miss the tongue length is the hypotenuse of 54 / inclinedShotFactor
                        // and 54, divided by 10; with a factor of 0.4375 that is about 134.7 / 10
                        // ≈ 13.5.
                        ship1.lengthScale = (float)Math.Pow(Math.Pow(54 / this.inclinedShotFactor, 2) + Math.Pow(54, 2), 0.5) / 10;

                        ship1.SetVibration(0.0f, 0.5f, 0.09f);

                    }
                }
            }


            // X on any pad, on pattern 0 with more than one chain, rotates chain tails one way
            // with RingShift; B below does the same in the other direction. The index is one below
            // the rounded aim quotient, clamped to the longest chain's last index: Y 220, radius
            // 110 and spacing 22 give 4, clamped to 2 when the longest chain has three pearls.
            // Index 0 is never shifted, so whole chains never move.
            if (XInputHelper.GamePads[0].XPressed || XInputHelper.GamePads[1].XPressed || XInputHelper.GamePads[2].XPressed || XInputHelper.GamePads[3].XPressed)
            {

                if (this.chainCount > 1 && SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 0)
                {
                    int aimIndex = (int)Math.Round((chainOffset.Y - aimCircleRadius) / elementDistances) - 1;

                    int maxChainLength = 0;
                    for (int i = 0; i < chainCount; i++)
                    {
                        maxChainLength = this[i].Count > maxChainLength ? this[i].Count : maxChainLength;
                    }

                    if (aimIndex > maxChainLength - 1)
                    {
                        aimIndex = maxChainLength - 1;
                    }



                    if (aimIndex > 0)
                    {
                        // Only a shift that moved something records the time for the ship's
                        // left-leg transition.
                        if (this.RingShift(aimIndex, -1))
                        {
                            ship1.leftLegsTransitionTime = time;
                        }
                    }
                }
            }

            if (XInputHelper.GamePads[0].BPressed || XInputHelper.GamePads[1].BPressed || XInputHelper.GamePads[2].BPressed || XInputHelper.GamePads[3].BPressed)
            {

                if (this.chainCount > 1 && SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 0)
                {
                    int aimIndex = (int)Math.Round((chainOffset.Y - aimCircleRadius) / elementDistances) - 1;

                    int maxChainLength = 0;
                    for (int i = 0; i < chainCount; i++)
                    {
                        maxChainLength = this[i].Count > maxChainLength ? this[i].Count : maxChainLength;
                    }

                    if (aimIndex > maxChainLength - 1)
                    {
                        aimIndex = maxChainLength - 1;
                    }



                    if (aimIndex > 0)
                    {
                        // Only a shift that moved something records the time for the ship's
                        // right-leg transition.
                        if (this.RingShift(aimIndex, +1))
                        {
                            ship1.rightLegsTransitionTime = time;

                        }
                    }
                }

            }

          

            // Holding the right trigger past half way on any pad sets lockStickAmplitude on the
            // ship; releasing it clears it.
            if (XInputHelper.GamePads[0].RightTrigger > 0.5 || XInputHelper.GamePads[1].RightTrigger > 0.5 || XInputHelper.GamePads[2].RightTrigger > 0.5 || XInputHelper.GamePads[3].RightTrigger > 0.5)
            {
                ship1.lockStickAmplitude = true;
            }
            else
            {
                ship1.lockStickAmplitude = false;
            }


            // Collision testing runs after the shots, so a pearl just pulled out by the tongue is
            // already among the loose pearls it checks.
            CheckCollision();

            // Pearls the ship reports spitting out are taken off caughtPearls and the ship's count
            // is reset, so each is subtracted once.
            if (ship1.spitoutPearls > 0)
            {
                this.caughtPearls -= ship1.spitoutPearls;
                ship1.spitoutPearls = 0;
            }

            // One pass over the chains collects the shortest chains, sums colour counts, finds the
            // longest chain, and removes chains that are empty once all pearls exist.
            List<int> minChainIndex = new List<int>();

            this.clockColorCount[0] = 0;
            this.clockColorCount[1] = 0;
            this.clockColorCount[2] = 0;
            this.maxChainLength = 0;

            for (int i = 0; i < this.chainCount; i++)
            {
                if (minChainIndex.Count == 0)
                {
                    minChainIndex.Add(i);
                }
                else
                {
                    // Ties are kept: lengths 3, 1, 1, 2 leave minChainIndex as [1, 2], and a new
                    // pearl goes to one of these at random.
                    if (((Chain)this[i]).Count < ((Chain)this[minChainIndex[0]]).Count)
                    {
                        minChainIndex.Clear();
                        minChainIndex.Add(i);
                    }
                    else if (((Chain)this[i]).Count == ((Chain)this[minChainIndex[0]]).Count)
                    {
                        minChainIndex.Add(i);
                    }
                }

                this.clockColorCount[0] += ((Chain)this[i]).chainColorCount[0];
                this.clockColorCount[1] += ((Chain)this[i]).chainColorCount[1];
                this.clockColorCount[2] += ((Chain)this[i]).chainColorCount[2];
                if (this.maxChainLength < ((Chain)this[i]).Count)
                {
                    this.maxChainLength = ((Chain)this[i]).Count;
                }

                //if chain is emtpy and there are no more pearls to be added...
                if (((Chain)this[i]).Count == 0 && this.numberPearlsCreated >= maxNumberPearls)

                {
                    // RearrangeChains runs before the removal, with the old count, so its
                    // wraparound indices still include the chain being removed.
                    RearrangeChains(chainCount, i, false);

                    ((Chain)this[i]).Delete = true;
                    ((Chain)this[i]).Destroyed = true;

                    // After the removal the ship drops the same angle index and both counts fall
                    // by one, because every later child, loose pearls included, has moved down by
                    // one.
                    this.RemoveAt(i);

                    ship1.RemoveChainAngle(i);



                    chainCount--;
                    firstPearlIndex--;

                    // Loose pearls aiming at chains after the removed one must have their index
                    // lowered to stay on the same chain; those aiming at the removed one lose it.
                    for (int j = firstPearlIndex; j < this.Count; j++)
                    {
                        Pearl pearl = this[j] as Pearl;
                        if (pearl != null && pearl.magneticChainIndex > i)
                        {
                            pearl.magneticChainIndex--;
                        }
                        else if (pearl != null && pearl.magneticChainIndex == i)
                        {
                            pearl.magneticChainIndex = -1;
                        }
                    }

                    // The index goes to the front, and the oldest entries beyond
                    // RespawnChainsInARow are dropped, so at most that many chains come back.
                    removedChainIndex.Insert(0, i);

                    while (removedChainIndex.Count > SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].RespawnChainsInARow)
                    {
                        removedChainIndex.RemoveAt(removedChainIndex.Count - 1);
                    }


                    // Each removal pushes the respawn time to now plus RespawnChainTimeDelay.
                    this.addChainAtTime = (float)time.TotalSeconds + SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].RespawnChainTimeDelay;

                    // i is lowered so the chain that moved into slot i is checked in the same
                    // pass.
                    i--;

                }
                //if chains get removed add new chain after X seconds 
            }

            // A respawn needs at least one chain left, a pending index, the delay passed and a
            // positive RespawnChainFlyCount.
            if (chainCount > 0 && removedChainIndex.Count > 0 && (float)time.TotalSeconds > addChainAtTime && SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].RespawnChainFlyCount > 0)
            {
                // The new chain goes between the chain now at the removed index, wrapped to 0 past
                // the end, and the one before it, wrapped to the last. Their start-angle gap is
                // folded to at most π, or a full turn when one chain is left, and the new start
                // angle lies halfway: start angles 1.0 and 3.0 give a gap of 2.0 and a new start
                // of 2.0.
                int index = removedChainIndex[0];
                int helpIndex = removedChainIndex[0] - 1;

                if (index >= chainCount)
                {
                    index = 0;
                }
                if (helpIndex < 0)
                {
                    helpIndex = chainCount - 1;
                }

                float startAngleGap = 2 * (float)Math.PI;

                if (chainCount > 1)
                {
                    startAngleGap = Math.Abs(((Chain)this[index]).StartAngle - ((Chain)this[helpIndex]).StartAngle);
                    if (startAngleGap > Math.PI)
                    {
                        startAngleGap = (float)(2 * Math.PI - startAngleGap);
                    }
                }



                float startAngle = ((Chain)this[helpIndex]).StartAngle + startAngleGap / 2;

                // The chain is inserted empty at the removed index and takes over the helper
                // chain's current rotation, so it turns in step with its neighbours.
                this.Insert(removedChainIndex[0], new Chain(game, center + RotatePointOnZAxis(chainOffset, startAngle + ((Chain)this[helpIndex]).Angle), startAngle, 0, elementDistances, angleIncrement, AssignPearl));


                ((Chain)this[removedChainIndex[0]]).Angle = ((Chain)this[helpIndex]).Angle;

                ship1.InsertChainAngle(removedChainIndex[0], startAngle + ((Chain)this[helpIndex]).Angle);

                Sound.PlayCue(Sounds.Respawn);

                // chainCount still holds the count before the insertion, which is what
                // RearrangeChains takes as its old count when insert is set.
                RearrangeChains(chainCount, removedChainIndex[0], true);

                // A respawned chain raises the pearl limit, and minChainIndex is set to it alone
                // so the next new pearl goes there.
                this.maxNumberPearls += SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].RespawnChainFlyCount;

                minChainIndex.Clear();

                minChainIndex.Add(removedChainIndex[0]);

                chainCount++;
                this.firstPearlIndex++;


                // Loose pearls aiming at the inserted index or any later one follow their chain up
                // by one.
                for (int j = firstPearlIndex; j < this.Count; j++)
                {
                    Pearl pearl = this[j] as Pearl;
                    if (pearl != null && pearl.magneticChainIndex >= removedChainIndex[0])
                    {
                        pearl.magneticChainIndex++;
                    }
                }

                // The respawned index is dropped; if more wait, the next respawn comes a full
                // delay from now.
                removedChainIndex.RemoveAt(0);

                if (removedChainIndex.Count > 0)
                {
                    this.addChainAtTime = (float)time.TotalSeconds + SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].RespawnChainTimeDelay;
                }
            }


            //mute pearls of a color that has left the clock
            for (int i = 0; i < 3; i++)
            {
                // A colour is blocked on the clock and on every chain the first time its count
                // reaches zero, and unblocked as soon as pearls of it return; nothing is written
                // while the state stays the same.
                if (this.clockColorCount[i] == 0)
                {
                    if (!blockedColors[i])
                    {
                        blockedColors[i] = true;
                        for (int j = 0; j < this.chainCount; j++)
                        {
                            ((Chain)this[j]).blockedColors[i] = true;
                        }
                    }
                }
                else
                {
                    if (blockedColors[i])
                    {
                        blockedColors[i] = false;
                        for (int j = 0; j < this.chainCount; j++)
                        {
                            ((Chain)this[j]).blockedColors[i] = false;
                        }
                    }
                }
            }

            // Direction flips only when KeepDirectionIntervall is positive. The first schedule
            // adds five extra seconds; each flip negates the shared angleIncrement, gives it to
            // every chain and schedules the next one KeepDirectionIntervall plus a random whole
            // number of seconds below DirectionChangeIntervall later.
            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].KeepDirectionIntervall > 0)
            {
                if (directionChangAtTime == 0)
                {
                    directionChangAtTime = (float)time.TotalSeconds + 5 + SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].KeepDirectionIntervall + random.Next(SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].DirectionChangeIntervall);
                }

                if ((float)time.TotalSeconds > directionChangAtTime)
                {
                    angleIncrement *= -1;
                    for (int i = 0; i < this.chainCount; i++)
                    {
                        ((Chain)this[i]).angleIncrement = angleIncrement;
                    }

                    directionChangAtTime = (float)time.TotalSeconds + SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].KeepDirectionIntervall + random.Next(SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].DirectionChangeIntervall);

                }
            }

            //add pearl every X seconds
            if (newPearlAddedAtTime == 0)
            {
                // A first Update at 3 seconds schedules the first new pearl for 8 seconds.
                newPearlAddedAtTime = (float)time.TotalSeconds + 5f;
            }
            // A pearl is added only when due, with a shortest chain present and the limit not
            // reached; the next is scheduled FlyGenerationTimeDelay later, a flight cue starts
            // directly while the created count after the increment is below six, and the pearl
            // goes to a randomly chosen shortest chain.
            if ((float)time.TotalSeconds > newPearlAddedAtTime && minChainIndex.Count > 0 && this.Count > 0 && this.numberPearlsCreated < this.maxNumberPearls)
            {
                numberPearlsCreated++;

                newPearlAddedAtTime = (float)time.TotalSeconds + SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].FlyGenerationTimeDelay;

                if (numberPearlsCreated < 6)
                {
                    this.backgroundFlies.Add(Sound.Play(Sounds.Flying));
                }
                ((Chain)this[minChainIndex[random.Next(minChainIndex.Count)]]).AddNewPearl();
            }

            // The level ends when no pearl of any colour remains in a chain.
            levelEnded = (clockColorCount[0] == 0) && (clockColorCount[1] == 0) && (clockColorCount[2] == 0);


            // Pearls not lost over the border, plus one, are compared with the WinRatio share of
            // the limit: with a limit of 60 and a ratio of 0.6, 20 deleted gives 41 ≥ 36 and wins,
            // while 26 deleted gives 35 and does not.
            levelWon = ((this.maxNumberPearls - this.deletedPearls + 1) >= (maxNumberPearls * SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].WinRatio));


            // After the end the display slides right by 4 per update; starting from 190 it passes
            // 210 on the sixth update and its Y is set to 200.
            if (levelEnded)
            {
                this.capturedPearls.position.X += 4f;

                if (this.capturedPearls.position.X > 210)
                {
                    this.capturedPearls.position.Y = 200;
                }
            }
        }

        /// <summary>
        /// Rotates the tails of all chains from shiftIndex on by one chain around the ring and
        /// returns whether any pearl moved; shiftStep is reduced to its sign, zero counting as -1.
        /// With +1 each chain receives the tail of the next-indexed chain and the last receives the
        /// first chain's tail; with -1 each receives the previous chain's tail and the first
        /// receives the last chain's. The first chain's tail waits in a temporary chain so it is
        /// not mixed with the tail arriving there.
        /// </summary>
        public bool RingShift(int shiftIndex, int shiftStep)
        {

            int firstChain, lastChain;

            if (shiftStep > 0)
            {
                shiftStep = 1;
                firstChain = 0;
                lastChain = chainCount - 1;
            }
            else
            {
                shiftStep = -1;
                firstChain = chainCount - 1;
                lastChain = 0;
            }

            bool shifted = false;

            Chain tempChain = null;

            // The temporary chain is only used when the first chain reaches shiftIndex; otherwise
            // nothing wraps around to the far end.
            if (((Chain)this[firstChain]).Count > shiftIndex)
            {
                tempChain = new Chain(game, new Vector3(0, 0, 0), 0f, 0, elementDistances, 120, AssignPearl);
                shifted = this.ChainPearlExchange((Chain)this[firstChain], shiftIndex, tempChain, 0, shiftStep);

            }


            for (int i = 0; i < chainCount - 1; i++)
            {
                int toChain = 0;
                int fromChain = 0;
                if (shiftStep == 1)
                {
                    toChain = i + shiftStep;
                    if (toChain > chainCount - 1)
                    {
                        toChain = 0;
                    }
                    fromChain = i;
                }
                else
                {
                    toChain = chainCount - 1 - i + shiftStep;
                    if (toChain < 0)
                    {
                        toChain = chainCount - 1;
                    }
                    fromChain = chainCount - 1 - i;
                }


                // Each pass moves the tail of the chain at toChain into the chain at fromChain,
                // whose own tail has already gone or never existed, so the pearls land at its end.
                shifted |= this.ChainPearlExchange(((Chain)this[toChain]), shiftIndex, ((Chain)this[fromChain]), shiftIndex, shiftStep);

            }

            if (tempChain != null)
            {
                shifted |= this.ChainPearlExchange(tempChain, 0, ((Chain)this[lastChain]), shiftIndex, shiftStep);
            }


            // The flee cue plays once per shift that moved anything.
            if (shifted)
            {
                Sound.PlayCue(Sounds.Flee);
            }

            return shifted;

        }

        /// <summary>
        /// Moves every element of fromChain from fromIndex to its end into toChain, keeping their
        /// order, and returns whether at least one moved. The loop bound is the starting count and
        /// each pass removes at fromIndex, so successive tail elements are taken. When toChain has
        /// no element at toIndex they are appended; otherwise they are inserted at toIndex + i.
        /// </summary>
        public bool ChainPearlExchange(Chain fromChain, int fromIndex, Chain toChain, int toIndex, int shiftStep)
        {
            bool addAtEnd = false;

            if (toChain.Count - 1 < toIndex)
            {
                addAtEnd = true;
            }


            int count = fromChain.Count;
            SceneItem sceneItem = null;

            for (int i = fromIndex; i < count; i++)
            {
                // The first moved pearl is made non-explodable and offset along X by the distance
                // between the two chains' base points (the element at each index, else the last
                // pearl, else the chain position), signed against shiftStep: bases 50 apart with a
                // step of +1 give an X offset of -50.
                if (i == fromIndex)
                {
                    //first element after swap

                    Vector3 fromBase;



                    if (fromIndex > fromChain.Count - 1)
                    {
                        if (fromChain.Count == 0)
                        {
                            fromBase = fromChain.Position;
                        }
                        else
                        {
                            fromBase = ((Pearl)fromChain[fromChain.Count - 1]).Position;

                        }
                    }
                    else
                    {
                        fromBase = ((Pearl)fromChain[fromIndex]).Position;
                    }

                    ((Pearl)fromChain[i]).isExplodable = false;


                    Vector3 toBase;

                    if (toIndex > toChain.Count - 1)
                    {
                        if (toChain.Count == 0)
                        {
                            toBase = toChain.Position;
                        }
                        else
                        {
                            toBase = ((Pearl)toChain[toChain.Count - 1]).Position;
                        }
                    }
                    else
                    {
                        toBase = ((Pearl)toChain[toIndex]).Position;
                    }




                    ((Pearl)fromChain[i]).isExplodable = false;


                    ((Pearl)fromChain[i]).currentOffset.X = (fromBase - toBase).Length() * -shiftStep;

                }

                sceneItem = fromChain[fromIndex];
                fromChain.RemoveAt(fromIndex);
                if (addAtEnd)
                {
                    toChain.Add(sceneItem);
                }
                else
                {
                    toChain.Insert(toIndex + i, sceneItem);

                }
            }

            // sceneItem is only set inside the loop, so false means fromChain had nothing from
            // fromIndex on.
            return sceneItem != null;

        }


        /// <summary>
        /// Re-spaces the ring around the chain at currentIndex, which is about to be removed or has
        /// just been inserted, by turning chains on both sides; oldChainCount is the count before
        /// the change. Walking outward, first goes up and second down with wraparound, and each
        /// pair turns by equal amounts in opposite directions. Removing index 1 of four chains at
        /// 0°, 90°, 180° and 270° turns chain 0 by +30° and chain 2 by -30°, giving 30°, 150° and
        /// 270°.
        /// </summary>
        public void RearrangeChains(int oldChainCount, int currentIndex, bool insert)
        {

            // newAngleDifference is the spacing for oldChainCount chains and angleDifference the
            // spacing after the change, for one more or one fewer chain.
            float newAngleDifference = 6.28318f / oldChainCount;
            float angleDifference;

            if (insert)
            {
                angleDifference = 6.28318f / (oldChainCount + 1);

            }
            else
            {
                angleDifference = 6.28318f / (oldChainCount - 1);
            }

            // Inserting a chain at 60° among three at 0°, 120° and 240° gives a shift of 90° - 60°
            // = 30° with posNeg -1, so chain 0 goes to 330° and the chain at 120° to 150°, leaving
            // 90° between all four.
            float startAngleShift;
            if (insert)
            {
                startAngleShift = angleDifference - newAngleDifference / 2;
            }
            else
            {
                startAngleShift = newAngleDifference - angleDifference / 2;
            }

            // times is the number of neighbour pairs to turn: three old chains give one, four give
            // one on removal and two on insertion.
            int times;
            if (oldChainCount % 2 == 1)
            {
                times = (oldChainCount - 1) / 2;
            }
            else if (insert)
            {
                times = oldChainCount / 2;
            }
            else
            {
                times = (oldChainCount - 2) / 2;
            }

            // posNeg turns the shift around on insertion, so neighbours move away from the new
            // chain rather than toward a gap.
            float posNeg = 1;

            if (insert)
            {
                posNeg = -1;
            }

            int first = currentIndex + 1;
            int second = currentIndex - 1;






            // Wraparound uses oldChainCount + 1 on insertion because the new chain is already in
            // the list, and oldChainCount on removal because the old one is still there.
            for (int i = 0; i < times; i++)
            {
                if (insert)
                {
                    if (first >= oldChainCount + 1)
                    {
                        first = 0;
                    }

                    if (second < 0)
                    {
                        second = oldChainCount;
                    }


                }
                else
                {
                    if (first >= oldChainCount)
                    {
                        first = 0;
                    }

                    if (second < 0)
                    {
                        second = oldChainCount - 1;
                    }
                }

                // Patterns above 0 only record the shift in currentStartAngleShift and change
                // startAngle. Pattern 0 sets the first pearl's currentOffset from the turn,
                // computed with the old Position and rotated into the chain's frame, before
                // turning the chain's Position about Z and adjusting StartAngle.
                if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern > 0)
                {
                    ((Chain)this[second]).currentStartAngleShift = startAngleShift * posNeg;
                    ((Chain)this[first]).currentStartAngleShift = -startAngleShift * posNeg;
                    ((Chain)this[second]).startAngle += startAngleShift * posNeg;
                    ((Chain)this[first]).startAngle -= startAngleShift * posNeg;

                }
                else
                {
                    if (((Chain)this[second]).Count > 0)
                    {
                        ((Pearl)((Chain)this[second])[0]).currentOffset = RotatePointOnZAxis((((Chain)this[second]).Position - RotatePointOnZAxis(((Chain)this[second]).Position, startAngleShift * posNeg)), (-((Chain)this[second]).StartAngle - ((Chain)this[second]).Angle - startAngleShift * posNeg)) ;
                        
                    }
                    if (((Chain)this[first]).Count > 0)
                    {
                        ((Pearl)((Chain)this[first])[0]).currentOffset = RotatePointOnZAxis((((Chain)this[first]).Position - RotatePointOnZAxis(((Chain)this[first]).Position, -startAngleShift * posNeg)), (-((Chain)this[first]).StartAngle - ((Chain)this[first]).Angle + startAngleShift * posNeg)) ;
                        
                    }

                    ((Chain)this[second]).Position = RotatePointOnZAxis(((Chain)this[second]).Position, startAngleShift * posNeg);
                   
                    ((Chain)this[first]).Position = RotatePointOnZAxis(((Chain)this[first]).Position, -startAngleShift * posNeg);

                    ((Chain)this[second]).StartAngle += startAngleShift * posNeg;
                    ((Chain)this[first]).StartAngle -= startAngleShift * posNeg;

        
                }

                // Each further pair turns by one spacing difference less: removing the chain at
                // 60° from six at 0° to 300° turns the first pair by 24° and the second by 12°,
                // giving 24°, 96°, 168°, 240° and 312°.
                if (insert)
                {
                    startAngleShift -= newAngleDifference - angleDifference;
                }
                else
                {
                    startAngleShift -= angleDifference - newAngleDifference;
                }
                first++;
                second--;
            }
        }

        /// <summary>
        /// Checks each loose pearl from firstPearlIndex on: pearls past the border are counted and
        /// flagged for deletion, captured pearls go to the display, free pearls are tested against
        /// chains, and falling pearls are pulled toward the ship and tested against it.
        /// </summary>
        public void CheckCollision()
        {

            for (int i = firstPearlIndex; i < this.Count; i++)
            {
                Pearl pearl = (Pearl)this[i];

                if (pearl != null)
                {


                    //pearl position > border
                    if (pearl.Position.X > 295 || pearl.Position.X < -295 || pearl.Position.Y > 315 || pearl.Position.Y < -215)
                    {
                        // Past X ±295, Y 315 or Y -215 a pearl is counted as deleted, flagged and
                        // silenced, and one flight cue stops as in CapturePearl; it stays in the
                        // children here.
                        this.deletedPearls++;

                        pearl.Delete = true;
                        pearl.Destroyed = true;

                        pearl.Silence();

                        int numberPearlsOnClock = numberPearlsCreated - this.deletedPearls - this.capturedPearls.Count;

                        if (numberPearlsOnClock < 6)
                        {
                            Sound.Stop(this.backgroundFlies[numberPearlsOnClock]);
                        }

                        continue;

                    }

                    if (pearl.pearlCaptured)
                    {
                        CapturePearl(pearl);
                    }
                    else if (!pearl.attached && !pearl.falling)
                    {
                        // A pearl with a magnetic target is tested only against the chain at
                        // magneticChainIndex; if that index is -1 or the child there is not a
                        // Chain, the target is cleared, which lets the general test below run this
                        // frame.
                        if (pearl.magneticPearl != null)
                        {
                            Chain magneticChain = null;

                            if (pearl.magneticChainIndex > -1)
                            {
                                magneticChain = this[pearl.magneticChainIndex] as Chain;

                            }

                            if (magneticChain == null)
                            {
                                pearl.magneticPearl = null;
                                pearl.magneticChainIndex = -1;
                                pearl.magneticPearlIndex = -1;
                            }
                            else
                            {
                                // A true result from the chain's own test removes the pearl from
                                // the clock's children.
                                if (magneticChain.CheckCollision(pearl))
                                {
                                    this.Remove(pearl);
                                }
                            }
                        }


                        if (pearl.magneticPearl == null)
                        {
                            // Without a target the pearl is tested against chains in child order;
                            // the scan stops at the first child that is not a Chain, which follows
                            // the chains, or at the first chain reporting a hit.
                            foreach (SceneItem sceneItem in this)
                            {
                                if (!(sceneItem is Chain))
                                {
                                    break;
                                }

                                Chain chain = (Chain)sceneItem;

                                if (chain.CheckCollision(pearl))
                                {
                                    this.Remove(pearl);
                                    break;
                                }
                            }
                        }
                    }
                    else if (!pearl.attached && pearl.falling)
                    {
                        // A falling pearl's gravity centre follows the ship's current position,
                        // and a catch reported by the ship adds to caughtPearls.
                        pearl.gravityCenter = ship1.position;

                        if (ship1.CheckCollision(pearl))
                        {
                            this.caughtPearls++;
                        }
                    }
                }
            }
        }
    }
}
