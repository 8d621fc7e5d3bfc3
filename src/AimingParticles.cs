/*
 * Drives a 90-point sprite effect around an aiming direction. It draws either a scrolling line of
 * 20 points along the direction plus a ring of 70 points, or single points spawned one at a time
 * into a ring buffer. RepositionParticles rewrites every vertex on each call and stores the ring
 * radius in circleRadius, while Reposition and RepositionFlame each overwrite only the slot at
 * reposIndex and then advance it. Render reads circleRadius and a pulsation counter to set the
 * effect's size parameters, draws the array as additive point sprites, and then resets some render
 * states. All three update methods share the one vertex array, so whichever ran last decides what
 * is drawn.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Spacewar
{
    /// <summary>
    /// Point-sprite particle set derived from Shape; it overrides Create and Render, and its vertex
    /// array is filled by the public Reposition methods before Render draws it.
    /// </summary>
    public class AimingParticles: Shape
    {
        /// <summary>
        /// Vertex whose fields lie in declaration order at byte offsets 0, 12, 16, 28 and 40,
        /// matching VertexElements and SizeInBytes, so reordering or resizing a field means
        /// changing all three together.
        /// </summary>
        [Serializable]
        public struct SpriteVertex
        {
            // Position of the sprite in world space
            public Vector3 Position;
            // Fade amount for the sprite
            public Color Color;
            // Speed and direction of the velocity
            public Vector3 Velocity;
            // Acceleration of the sprite
            public Vector3 Acceleration;
            // Size of the point sprite
            public float PointSize;

            #region SpriteVertex Constructor
            // Constructor
            public SpriteVertex(Vector3 position, Color color)
            {
                Position = position;
                Color = color;
                Velocity = Vector3.Zero;
                Acceleration = Vector3.Zero;
                // Only vertices built with this constructor get 66; the array in AimingParticles
                // is allocated with new, so its elements start with PointSize 0, and nothing in
                // the class sets it afterwards.
                PointSize = 66f;
            }
            #endregion  

            #region Sprite Vertex Declaration
            /// <summary>
            /// Color takes 4 packed bytes, so Velocity starts at 16; Acceleration reuses the
            /// Position usage with index 2 so it does not clash with the real position at index 0.
            /// </summary>
            public static readonly VertexElement[] VertexElements =
            {
                // float3 Position : POSITION;
                new VertexElement( 0, 0, 
                    VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, 
                    VertexElementUsage.Position, 0 ),
                // float4 Color    : COLOR0 ;
                new VertexElement( 0, 12, 
                    VertexElementFormat.Color,
                    VertexElementMethod.Default, 
                    VertexElementUsage.Color, 0),
                // float3 Velocity : NORMAL0;
                new VertexElement( 0, 16, 
                VertexElementFormat.Vector3, 
                VertexElementMethod.Default, 
                VertexElementUsage.Normal, 0 ),
                // float3 Acceleration : POSITION2
                new VertexElement( 0, 28, 
                    VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, 
                    VertexElementUsage.Position, 2 ),
                //float PointSize:PSIZE
                new VertexElement( 0, 40, 
                VertexElementFormat.Single, 
                VertexElementMethod.Default, 
                VertexElementUsage.PointSize , 0)
            };
            #endregion

            // The constant number of bytes in this structure.
            public static int SizeInBytes { get { return 44; } }  // 11 floats * 4 = 44 bytes

            // Overloaded operators
            #region Overloaded operators
            public static bool operator !=(SpriteVertex left, SpriteVertex right)
            {
                return !(left == right);
            }
            /// <summary>
            /// PointSize is not compared, so two vertices that differ only in size count as equal.
            /// </summary>
            public static bool operator ==(SpriteVertex left, SpriteVertex right)
            {
                return (left.Position == right.Position && left.Color == right.Color &&
                    left.Velocity == right.Velocity && left.Acceleration == right.Acceleration);
            }
            public override bool Equals(Object obj)
            {
                // obj must be a boxed SpriteVertex; the unboxing cast throws for any other type.
                return this == (SpriteVertex)obj;
            }
            public override int GetHashCode()
            {
                // ORs the hashes of the same four fields that == compares, so vertices that
                // compare equal always hash alike.
                return Position.GetHashCode() | Color.GetHashCode() | Velocity.GetHashCode() | Acceleration.GetHashCode();
            }
            public override string ToString()
            {
                // Prints only the position, comma-separated, such as 1,2,3.
                return string.Format("{0},{1},{2}", Position.X, Position.Y, Position.Z);
            }
            #endregion
        }

        #region Fields
        Effect m_effect;
        /// <summary>
        /// 90 vertices; RepositionParticles uses 0-19 for the line and 20-89 for the ring, while
        /// Reposition and RepositionFlame cycle through all of them.
        /// </summary>
        SpriteVertex[] m_sprites;

        VertexDeclaration m_vDec;
        protected GraphicsDevice GraphicsDevice;
        Random m_rand;
        /// <summary>
        /// Added to ParticleSize in Render and stepped by one per Render call, bouncing between -1
        /// and 81 as sizeUp flips.
        /// </summary>
        int sizePulsation = 0;
        bool sizeUp = true;
        /// <summary>
        /// Next slot that Reposition or RepositionFlame overwrites; it wraps to 0 after 89.
        /// </summary>
        int reposIndex = 0;
        /// <summary>
        /// Ring radius in the XY plane; RepositionParticles reads it to space the line points and
        /// then replaces it, and Render feeds it into both size parameters.
        /// </summary>
        public float circleRadius = 70;
        #endregion

        /// <summary>
        /// The device is fetched first because the vertex declaration needs it, and the effect must
        /// be loaded before its SpriteTexture parameter is set.
        /// </summary>
        public AimingParticles(Game game) : base(game)
        {
         

            // Get the game's graphics device
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice = graphics.GraphicsDevice;
            
            // Create the vertex declaration
            m_vDec = new VertexDeclaration(GraphicsDevice, SpriteVertex.VertexElements);


            // Load the shader
            m_effect = SpacewarGame.ContentManager.Load<Effect>(SpacewarGame.Settings.MediaPath + @"shaders\PointSprite");
            
            // Set shader parameters 
            m_effect.Parameters["SpriteTexture"].SetValue(SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + @"textures\flare"));
            
            // Create an array of particles
             m_sprites = new SpriteVertex[90];

             m_rand = new Random();
             reposIndex = 0;
        }

        #region unused interface methods 
        public override void Create(){}
        #endregion


        /// <summary>
        /// Velocity points along negative Z with a length in [0, 100), and each acceleration
        /// component lies in [-1, 1), since NextDouble returns values in [0, 1).
        /// </summary>
        private void PositionParticle(int index, Vector3 position)
        {
            m_sprites[index].Position = position;
            m_sprites[index].Velocity = new Vector3(0, 0,(float)m_rand.NextDouble() * -100f);
            m_sprites[index].Color = Color.White;
            m_sprites[index].Acceleration = new Vector3((float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1));
        }

        /// <summary>
        /// Positions the next particle along the direction from the center or on the aiming circle.
        /// </summary>
        /// <param name="center"></param>
        /// <param name="direction"></param>
        /// <param name="distance"></param>
        public void Reposition(Vector3 center, Vector3 direction,float distance)
        {
            float h = 16;//flower height
            float maxZ = 54;//flower radius
            center.Z += h;

            float rand = (float)m_rand.NextDouble();
            // One random draw picks both the branch and the placement: below 0.5 it scales the
            // distance along the line, and from 0.5 up it sets the ring angle.
            if (rand < 0.5)
            {
                // The point lies along direction at 2*rand (0 to 1) times
                // sqrt((maxZ/direction.Z)^2 + direction.Z^2); direction.Z is a divisor and must be
                // nonzero.
                Vector3 localCenter = Vector3.Multiply(direction, (float)(2 * rand * Math.Pow(Math.Pow(maxZ / direction.Z, 2) + Math.Pow(direction.Z, 2), 0.5)));

                PositionParticle(reposIndex, center + localCenter);
                reposIndex++;

            }
            else {
                // Scaling direction by maxZ/direction.Z gives an offset whose Z is exactly maxZ,
                // the spot where the ray from center reaches that height; Z is then set to the
                // absolute value maxZ + h = 70.
                Vector3 localCenter = Vector3.Multiply(direction, maxZ / direction.Z) + center;
                localCenter.Z = maxZ + h;

                // For rand in [0.5, 1) the angle is (4*(rand-0.5)-1)*pi/12, which falls within
                // [-15, 15) degrees about the world Z axis; rand 0.75 gives 0, so no rotation.
                PositionParticle(reposIndex, RotatePointOnZAxis(localCenter, (float)((4 * (rand - 0.5) - 1) * MathHelper.Pi / 12)));
                reposIndex++;
            }

            // Wraps the ring buffer so that slot 0 is overwritten next.
            if (reposIndex == m_sprites.Length)
            {
                reposIndex = 0;
            }



        }

        #region emitter for fly
        /// <summary>
        /// Places one point at the same random distance along direction as the first branch of
        /// Reposition, but always uses that branch and gives it a velocity along direction; it
        /// shares reposIndex with Reposition.
        /// </summary>
        public void RepositionFlame(Vector3 center, Vector3 direction, float distance)
        {
            float h = 16;//flower height
            float maxZ = 54;//flower radius
            center.Z += h;

            float rand = (float)m_rand.NextDouble();
           
            Vector3 localCenter = Vector3.Multiply(direction, (float)(2 * rand * Math.Pow(Math.Pow(maxZ / direction.Z, 2) + Math.Pow(direction.Z, 2), 0.5)));

            PositionFlameParticle(reposIndex, center + localCenter,direction);
            reposIndex++;


            if (reposIndex == m_sprites.Length)
            {
                reposIndex = 0;
            }



        }

        public void PositionFlameParticle(int index, Vector3 position,Vector3 direction)
        {
            m_sprites[index].Position = position;
            m_sprites[index].Velocity = direction;
            // Velocity is a field of an array element, which is a variable, so Normalize and *=
            // change the stored vertex in place.
            m_sprites[index].Velocity.Normalize();
            m_sprites[index].Velocity *= 100;
            m_sprites[index].Color = Color.White;
            m_sprites[index].Acceleration = new Vector3((float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1));
        }
        #endregion


        /// <summary>
        /// Rewrites every vertex from the current time: a line of 20 points scrolling along
        /// direction and 70 points evenly spaced on a ring, with spit choosing the scroll
        /// direction.
        /// </summary>
        public void RepositionParticles(Vector3 center, Vector3 direction, float distance,TimeSpan time,bool spit)
        {
            float maxZ = 54;//flower radius
            float h = 16;//flower height
            center.Z += h;
            // The distance argument is overwritten; spacing comes from the previous call's
            // circleRadius, so the first call uses 70 and gets 3.5.
            distance = circleRadius / 20;

            // After normalizing, the spacing below is in world units and the later division by
            // direction.Z uses the unit vector.
            direction.Normalize();
            int i;
            Vector3 position;


        
            for (i = 0; i < 20; i++)
            {
               
                // C# % keeps the sign of its left operand, so the time term is in [0, 1) when spit
                // and in (-1, 0] otherwise, moving points outward or inward by 3.67 spacings per
                // second; at t = 0.5, point 3 sits at 3.835 spacings when spit and at 2.165
                // otherwise.
                position = Vector3.Multiply(direction, (((float)time.TotalSeconds * 3.67f * (spit ? 1 : -1)) % 1) + i) * distance;

                // The test uses the offset before center is added, so points more than maxZ above
                // the raised center are parked at (0, 0, -40).
                if (position.Z <= maxZ)
                {
                    m_sprites[i].Position = center + position;
                }
                else
                {
                    m_sprites[i].Position = new Vector3(0, 0, -40);
                }
                m_sprites[i].Velocity = direction;
                m_sprites[i].Velocity.Normalize();
                m_sprites[i].Velocity *= 100;
                m_sprites[i].Color = Color.White;
                m_sprites[i].Acceleration = new Vector3((float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1));
                
            }

            Vector3 localCenter = Vector3.Multiply(direction, maxZ / direction.Z) + center;
            
            localCenter.Z = maxZ + h;
            
            // The 70 ring points share the full circle at 2*pi/70 each; starting j at 20 only
            // shifts the ring's phase.
            float angle = ((float)Math.PI * 2) / (m_sprites.Length - 20);
            
            for (int j = 20; j < m_sprites.Length; j++)
            {
                m_sprites[j].Position = RotatePointOnZAxis(localCenter, j * angle);
                // Velocity is the XY part of direction turned a quarter turn plus (j + offset)
                // angle steps, where the time offset is negative for even j and positive for odd j
                // and stays within two steps, so neighbouring points sweep in opposite senses.
                m_sprites[j].Velocity = RotatePointOnZAxis(new Vector3(direction.X, direction.Y, 0), ((((j % 2) * 2 - 1) * 8 * (float)time.TotalSeconds) % 2 + j) * angle + (float)Math.PI / 2);
                m_sprites[j].Velocity.Normalize();
                m_sprites[j].Velocity *= 100;
                m_sprites[j].Color = Color.White;
                m_sprites[j].Acceleration = new Vector3((float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1), (float)(2 * m_rand.NextDouble() - 1));
                
            }
            // Stores the ring's XY radius for the next call's spacing and for Render.
            circleRadius = (float)Math.Pow(Math.Pow(localCenter.X, 2) + Math.Pow(localCenter.Y, 2), 0.5);

        }

        /// <summary>
        /// Render the entire particle system
        /// </summary>
        public override void Render()
        {
            // Set some render state for effective sprite rendering
			GraphicsDevice.RenderState.PointSpriteEnable= true;
            // Additive blending (SourceAlpha, One) makes overlapping flares brighten, the alpha
            // test discards fully transparent pixels, and disabled depth writes stop sprites from
            // hiding one another.
            GraphicsDevice.RenderState.PointSize = 40f;
			GraphicsDevice.RenderState.AlphaBlendEnable = true;
			GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
			GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
			GraphicsDevice.RenderState.AlphaTestEnable = true;
			GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
			GraphicsDevice.RenderState.ReferenceAlpha = 0;
			GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
			// Select the appropriate vertex declaration
			GraphicsDevice.VertexDeclaration = m_vDec;
			
			// Update effect parameters
			m_effect.Parameters["WorldViewProj"].SetValue(World *
				SpacewarGame.Camera.View * SpacewarGame.Camera.Projection);
			m_effect.Parameters["CameraPosition"].SetValue(SpacewarGame.Camera.ViewPosition);
			// ContentManager caches by asset name, so reloading the flare texture each frame
			// returns the texture that is already loaded.
			m_effect.Parameters["SpriteTexture"].SetValue(SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + @"textures\flare"));
			// ParticleElipsity is 28 - circleRadius/20, so 24.5 at radius 70.
			m_effect.Parameters["ParticleElipsity"].SetValue(25f - circleRadius/(20f) + 3f);
			// At radius 70 and pulsation 0 this is 140; the value sent is the pulsation from
			// before the update below.
			m_effect.Parameters["ParticleSize"].SetValue(130f + sizePulsation + (circleRadius - 60));
            // Steps once per Render call: up until it passes 80 (reaching 81), then down until it
            // drops below 0 (reaching -1), giving a 164-call cycle.
            if (sizeUp)
            {
                sizePulsation++;
                if (sizePulsation > 80)
                {
                    sizeUp = false;
                }
            }
            else
            {
                sizePulsation--;
                if (sizePulsation < 0)
                {
                    sizeUp = true;
                }
            }
			
			// Pushes the parameter values set above to the device before the passes begin.
			m_effect.CommitChanges();

			// Begin the effect
			m_effect.Begin();

			foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
			{
            pass.Begin();
			// Render the vertices as a point list
			GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, m_sprites, 0, m_sprites.Length/3);
			GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, m_sprites, m_sprites.Length/3, m_sprites.Length/3);
			GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, m_sprites, 2 * m_sprites.Length/3, m_sprites.Length/3);

			pass.End();
            }

			m_effect.End();
            
			// Restore render states to normal values
			GraphicsDevice.RenderState.PointSpriteEnable = false;
            // Only point sprites, depth writes and the blend factors are reset; alpha blending,
            // the alpha test and the other states set above stay as set for later draws.
            GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
			GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            
        }

        /// <summary>
        /// Rotates about the world Z axis through the origin rather than about the particle center,
        /// so the ring is centred on that axis.
        /// </summary>
        public Vector3 RotatePointOnZAxis(Vector3 point, float angle)
        {
            return Vector3.Transform(point, Matrix.CreateRotationZ(angle));
        }

        
        
    }
}
