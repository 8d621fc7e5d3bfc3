/*
 * Builds and animates one blade of grass as a ribbon mesh of three rows of vertices. The middle
 * row follows a parabola that starts at the root and peaks at zenith, and the whole mesh is turned
 * about Z and offset by position. The constructor derives the shape constants. Initialize then
 * fetches the graphics device, InitializeVertexBuffer builds the rest pose, the index buffer and
 * the normals, and InitializeEffect loads the shader with fixed lighting. Push stores a bounded
 * target amplitude. Each Update may restart the wave phase, moves the apex and the sway angle,
 * damps both amplitudes and uploads new vertices, which Render then draws.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// Vertex k sits in row k / n and column k % n, so row j and bow point i give index j * n + i.
    /// Row 1 runs along the parabola and rows 0 and 2 are its side edges.
    /// </summary>
    class Grashalm : Shape
    {
        /// <summary>
        /// The parameter handles below are looked up from this effect once, in InitializeEffect,
        /// and are used by Render afterwards.
        /// </summary>
        private Effect effect;
        private EffectParameter worldParam;
        private EffectParameter inverseWorldParam;
        private EffectParameter worldViewProjectionParam;
        private EffectParameter viewPositionParam;
        private EffectParameter skinTextureParam;
        private EffectParameter ambientParam;
        private EffectParameter directionalDirectionParam;
        private EffectParameter directionalColorParam;
        private EffectParameter pointPositionParam;
        private EffectParameter pointColorParam;
        private EffectParameter pointFactorParam;
        private EffectParameter materialParam;
        
        /// <summary>
        /// Slope and y-intercept of the line through zenith that is perpendicular to the vector
        /// (zenith.X, zenith.Y); Update slides the apex along this line. Example: zenith (30, 40)
        /// gives rise -0.75 and yAxisSection 62.5, and x = 30 maps back to y = 40.
        /// </summary>
        private float rise;
        private float yAxisSection;
        /// <summary>
        /// amplitudeX is the peak sideways swing of the apex; current is what Update applies now,
        /// next is a pending target from Push, and ampDurationX is the swing period in seconds.
        /// </summary>
        private float amplitudeX;
        private float currentAmplitudeX;
        private float nextAmplitudeX;
        private float ampDurationX;
        private float dampingX;
        /// <summary>
        /// The same scheme for the sway angle that is added to the Z rotation.
        /// </summary>
        private float amplitudeRot; //in rad
        private float currentAmplitudeRot;
        private float nextAmplitudeRot;
        private float ampDurationRot;
        private float dampingRot;
        /// <summary>
        /// Set by Push and cleared at the start of the next Update.
        /// </summary>
        private bool pushNow = false;
        /// <summary>
        /// Phase origin of both waves; it is reset only when a push arrives while the blade is at
        /// rest.
        /// </summary>
        private TimeSpan pushTime;
        private int n; //number of points along bow
        /// <summary>
        /// Spacing along X between bow points in the rest pose, and also the unit of the texture
        /// coordinates.
        /// </summary>
        private int vd = 10; //vertex distance
        private int m = 3; //number of cross section points, must be = 3, change index init
        /// <summary>
        /// Apex of the rest parabola relative to the blade root; after the constructor its X is
        /// never 0.
        /// </summary>
        private Vector2 zenith;
        /// <summary>
        /// Sets how far along X the bow reaches, as a multiple of zenith.X; a value of 2 reaches
        /// about 2 * zenith.X, where the parabola returns to height 0.
        /// </summary>
        private float bowLength;
        public float rotationZ;

        protected int currentBuffNumber;
        /// <summary>
        /// Only one array is ever allocated, so currentBuffNumber must stay 0;
        /// InitializeVertexBuffer writes to index 0 directly.
        /// </summary>
        private VertexPositionNormalTexture[][] vertexData;
        private VertexDeclaration VertexPositionNormalTextureDeclaration;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        protected int totalVertices;
        protected int totalPrimitives;
        protected int totalIndices;
        protected GraphicsDevice GraphicsDevice;
        
        public Grashalm(Game game, Vector2 zenith, float bowLength, Vector3 position, float rotationZ)
            : base(game)
        {
            // X is a divisor in amplitudeX and in the parabola coefficients, so 0 is replaced with
            // 1.
            if (zenith.X == 0)
                zenith.X = 1;
            this.zenith = zenith;
            this.bowLength = bowLength;
            this.position = position;
            this.rotationZ = rotationZ;

            //derived values
            rise = -zenith.X / zenith.Y;
            yAxisSection = zenith.Y + (float)Math.Pow(zenith.X, 2) / zenith.Y;

            // Example: zenith (30, 40) has length 50, so amplitudeX is 10 * 40 / 30 ≈ 13.3,
            // ampDurationX is 0.5 s and ampDurationRot is 1 s.
            amplitudeX = (zenith.Length() / 5f) * (zenith.Y / zenith.X);
            ampDurationX = zenith.Length() / 100f;
            // Damping is applied once per Update call, not per second. Starting from 13.3, the X
            // amplitude drops below the 0.5 rest threshold after about 330 calls.
            dampingX = 0.99f;

            // A peak sway of about 30 degrees takes about 410 calls at 0.99 to fall below the rest
            // threshold 0.008726389, which is 3.1415 / 360, or half a degree.
            amplitudeRot = 3.1415f / 6f;
            ampDurationRot = ampDurationX * 2f;
            dampingRot = 0.99f;

            // Number of bow points, truncated: zenith (30, 40) with bowLength 2 gives 6. It must
            // be at least 2 for the mesh to have any quads, and a product below vd gives 0, which
            // makes the sizes in Initialize negative.
            n = (int)(bowLength * zenith.X / vd);

            Initialize(game);
        }

        /// <summary>
        /// Empty: the constructor builds all geometry through Initialize.
        /// </summary>
        public override void Create()
        {
        }

        private void Initialize(Game game)
        {
            // An n by m grid has (n-1)*(m-1) quads of two triangles each; n = 6 gives 18 vertices,
            // 20 triangles and 60 indices.
            totalVertices = n * m;
            totalPrimitives = (n-1) * (m-1) * 2;
            totalIndices = (n - 1) * (m - 1) * 6;

            vertexData = new VertexPositionNormalTexture[1][];
            vertexData[0] = new VertexPositionNormalTexture[totalVertices];

            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));

            // The device has to be known before InitializeVertexBuffer, which creates the GPU
            // buffers on it.
            this.GraphicsDevice = graphicsDeviceService.GraphicsDevice;
            VertexPositionNormalTextureDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionNormalTexture.VertexElements);
            InitializeVertexBuffer();
            InitializeEffect();
        }

        /// <summary>
        /// Returns early while both amplitudes are below the rest thresholds, which leaves the last
        /// uploaded pose in place.
        /// </summary>
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            //trigger for animation
            if (pushNow)
            {
                pushNow = false;
                // A push restarts the wave phase only when the blade is at rest; during a swing
                // the phase runs on, and the pending amplitude waits for a zero crossing.
                if (Math.Abs(currentAmplitudeX) < 0.5f && Math.Abs(currentAmplitudeRot) < 0.008726389f)
                    pushTime = time;
            }

            // The sway wave starts at -1 and crosses zero a quarter and three quarters of the way
            // into each ampDurationRot period; 3.1415 and 1.57075 are used as π and π/2.
            float stepRot = (float)Math.Sin(-1.57075 + ((time - pushTime).TotalSeconds % ampDurationRot) / ampDurationRot * 2.0 * 3.1415f);
            // Swapping only near a zero of the wave keeps the angle from jumping, because stepRot
            // times either amplitude is then close to 0.
            if (nextAmplitudeRot != 0 && stepRot > -0.01f && stepRot < 0.01f)
            {
                currentAmplitudeRot = nextAmplitudeRot;
                nextAmplitudeRot = 0;
            }

            // The X wave starts at 0, so after a push resets pushTime, the pending amplitude is
            // taken on that same Update.
            float pushStep = (float)Math.Sin(((time - pushTime).TotalSeconds % ampDurationX) / ampDurationX * 2.0 * 3.1415f);
            if (nextAmplitudeX != 0 && pushStep > -0.01f && pushStep < 0.01f)
            {
                currentAmplitudeX = nextAmplitudeX;
                nextAmplitudeX = 0;
            }

            if (Math.Abs(currentAmplitudeX) < 0.5f && Math.Abs(currentAmplitudeRot) < 0.008726389f)
                return;

            Vector2 vertex = new Vector2();
            // The apex is shifted along X and put back on the perpendicular line; e.g. pushStep 1
            // with amplitude 13.3 moves (30, 40) to about (43.3, 30).
            vertex.X = zenith.X + pushStep * currentAmplitudeX;
            vertex.Y = rise * vertex.X + yAxisSection;

            //dampen
            currentAmplitudeX *= dampingX;
            

            // A parabola through the root (0, 0) with its apex at the moved vertex, built the same
            // way as the rest shape in InitializeVertexBuffer.
            float a = -vertex.Y / (float)Math.Pow(vertex.X, 2);
            float b = 2f * vertex.Y / vertex.X;

            currentAmplitudeRot *= dampingRot;

            // Spacing scales with vertex.X so the bow keeps its reach relative to the moving apex;
            // at rest, 30 * 2 / 6 gives 10, equal to vd only when n is not truncated.
            float vertexDistance = vertex.X * bowLength / n; //scaled vertex distance

            for( int i = 0 ; i < n ; i++ )
            {
                float q = a * (float)Math.Pow(vertexDistance * i, 2) + b * vertexDistance * i;
                for( int j = 0 ; j < m ; j++ )
                {
                    
                    // Rows 0 and m-1 are moved -1 and +1 times zenith.Length() / 19 sideways and 4
                    // units down to form the edges, while the middle row stays on the parabola.
                    if (j == 0 || j == (m - 1))
                    {
                        // Local points are turned by rotationZ plus a quarter turn plus the
                        // current sway, then offset by position; the turn comes first because
                        // RotatePointOnZAxis rotates about the origin.
                        vertexData[currentBuffNumber][j * n + i].Position = position +
                        RotatePointOnZAxis(new Vector3(i * vertexDistance, (j - 1) * zenith.Length() / 19f, q - 4f), rotationZ + 1.57075f + stepRot * currentAmplitudeRot);
                    }
                    else
                    {
                        vertexData[currentBuffNumber][j * n + i].Position = position +
                        RotatePointOnZAxis(new Vector3(i * vertexDistance, 0, q), rotationZ + 1.57075f + stepRot * currentAmplitudeRot);
                    }
                }
            }
            // Normals depend on the new positions and are rebuilt here; CalculateNormals uploads
            // the array as well.
            CalculateNormals();
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertexData[currentBuffNumber]);
        }

        /// <summary>
        /// Scales are clamped to [-1, 1] of the maximum amplitudes, and on each axis a push weaker
        /// than the current swing changes nothing.
        /// </summary>
        public void Push(float ampScaleX, float ampScaleRot)
        {
            if (ampScaleX > 1f)
                ampScaleX = 1f;
            if (ampScaleX < -1f)
                ampScaleX = -1f;
            if (ampScaleRot > 1f)
                ampScaleRot = 1f;
            if(ampScaleRot < -1f)
                ampScaleRot = -1f;
            if( Math.Abs(amplitudeX * ampScaleX) > Math.Abs(currentAmplitudeX) )
            {
                nextAmplitudeX = amplitudeX * ampScaleX;
                // A stronger target keeps the sign of the current swing, so the blade carries on
                // in its present direction; with a current amplitude of 0 the product is 0 and the
                // given sign is kept.
                if (currentAmplitudeX * nextAmplitudeX < 0)
                    nextAmplitudeX *= -1;
                pushNow = true;
            }
            if (Math.Abs(amplitudeRot * ampScaleRot) > Math.Abs(currentAmplitudeRot))
            {
                nextAmplitudeRot = amplitudeRot * ampScaleRot;
                if (currentAmplitudeRot * nextAmplitudeRot < 0)
                    nextAmplitudeRot *= -1;
                pushNow = true;
            }
        }

        /// <summary>
        /// Builds the rest pose with spacing vd on the rest parabola, fills the indices, then
        /// creates and fills both GPU buffers.
        /// </summary>
        protected void InitializeVertexBuffer()
        {
            //indexBuffer init
            ushort[] indices = new ushort[totalIndices];

            float a = -zenith.Y / (float)Math.Pow(zenith.X, 2);
            float b = 2f * zenith.Y / zenith.X;

            // Each quad (i, j) writes only the corners no earlier quad wrote: first only at (0,
            // 0), second along row 0, third along column 0 and fourth every time, so each vertex
            // is written exactly once.
            for( int i = 0 ; i < n - 1 ; i++ )
            {
                float q = a * (float)Math.Pow(vd * i, 2) + b * vd * i;
                float q1 = a * (float)Math.Pow(vd * (i + 1), 2) + b * vd * (i + 1);
                for( int j = 0 ; j < m - 1 ; j++ )
                {
                    ushort first, second, third, fourth;
                    first = (ushort)(j * n + i);
                    second = (ushort)(j * n + i + 1);
                    third = (ushort)((j + 1) * n + i);
                    fourth = (ushort)((j + 1) * n + i + 1);

                    Vector3 basisPos = position;
                    // This normal is temporary; CalculateNormals replaces every normal at the end.
                    Vector3 normal = new Vector3(0, 0, 1);

                    //first vertex
                    if (j == 0 && i == 0)
                    {
                        basisPos = position +
                        RotatePointOnZAxis(new Vector3( i * vd, -1f * zenith.Length() / 19f, q - 4f), rotationZ + 1.57075f);
                        // Texture coordinates are grid positions in units of vd, not values from 0
                        // to 1.
                        Vector2 textCoords = new Vector2(i * vd, j * vd);
                        vertexData[0][first] = new VertexPositionNormalTexture(basisPos, normal, textCoords);
                    }
                    //vertix below
                    if(j == 0)
                    {
                        basisPos = position +
                        RotatePointOnZAxis(new Vector3((i + 1) * vd, -1f * zenith.Length() / 19f, q1 - 4f), rotationZ + 1.57075f);
                        Vector2 textCoords = new Vector2((i + 1) * vd, j * vd);
                        vertexData[0][second] = new VertexPositionNormalTexture(basisPos, normal, textCoords);
                    }


                    if (i == 0)
                    {
                        // The edge row is offset sideways and lowered like the fourth vertex;
                        // the middle row is not lowered.
                        if (j == m - 2)
                            basisPos = position +
                            RotatePointOnZAxis(new Vector3(i * vd, (1f) * zenith.Length() / 19f, q - 4f), rotationZ + 1.57075f);
                        else
                            basisPos = position +
                            RotatePointOnZAxis(new Vector3(i * vd, 0, q), rotationZ + 1.57075f);
                        Vector2 textCoords = new Vector2(i * vd, (j + 1) * vd);
                        vertexData[0][third] = new VertexPositionNormalTexture(basisPos, normal, textCoords);
                    }
                    //vertix below
                    if (j == m - 2)
                        basisPos = position + 
                        RotatePointOnZAxis(new Vector3((i + 1) * vd, (1f) * zenith.Length() / 19f, q1 - 4f), rotationZ + 1.57075f);
                    else
                        basisPos = position +
                        RotatePointOnZAxis(new Vector3((i + 1) * vd, 0, q1), rotationZ + 1.57075f);
                    Vector2 tCoords = new Vector2((i + 1) * vd, (j + 1) * vd);
                    vertexData[0][fourth] = new VertexPositionNormalTexture(basisPos, normal, tCoords);

                    // Each quad gets six indices at slot (j*(n-1)+i)*6, as triangles
                    // first-third-second and second-third-fourth that share one diagonal, the same
                    // split CalculateNormals uses; the indices are ushort values, so totalVertices
                    // must stay at or below 65536.
                    indices[(j * (n - 1) + i) * 6] = first;
                    indices[(j * (n - 1) + i) * 6 + 1] = third;
                    indices[(j * (n - 1) + i) * 6 + 2] = second;
                    indices[(j * (n - 1) + i) * 6 + 3] = second;
                    indices[(j * (n - 1) + i) * 6 + 4] = third;
                    indices[(j * (n - 1) + i) * 6 + 5] = fourth;
                }
            }
            vertexBuffer = new VertexBuffer(GraphicsDevice,
                VertexPositionNormalTexture.SizeInBytes * totalVertices,
                BufferUsage.None);

            vertexBuffer.SetData<VertexPositionNormalTexture>(vertexData[currentBuffNumber]);

            indexBuffer = new IndexBuffer(GraphicsDevice,
                sizeof(ushort) * totalIndices,
                BufferUsage.None,
                IndexElementSize.SixteenBits);

            indexBuffer.SetData<ushort>(indices);

            // This must run after vertexBuffer exists, because CalculateNormals uploads the
            // finished array to it.
            CalculateNormals();
        }

        protected void InitializeEffect()
        {
            // Parameters are fetched by name, so each of these names has to exist in the loaded
            // shader.
            effect = SpacewarGame.ContentManager.Load<Effect>(SpacewarGame.Settings.MediaPath + @"shaders\grashalm").Clone(GraphicsDevice);

            worldParam = effect.Parameters["world"];
            inverseWorldParam = effect.Parameters["inverseWorld"];
            worldViewProjectionParam = effect.Parameters["worldViewProjection"];
            viewPositionParam = effect.Parameters["viewPosition"];
            skinTextureParam = effect.Parameters["SkinTexture"];
            ambientParam = effect.Parameters["Ambient"];
            directionalDirectionParam = effect.Parameters["DirectionalDirection"];
            directionalColorParam = effect.Parameters["DirectionalColor"];
            pointPositionParam = effect.Parameters["PointPosition"];
            pointColorParam = effect.Parameters["PointColor"];
            pointFactorParam = effect.Parameters["PointFactor"];
            materialParam = effect.Parameters["Material"];

            // Lighting comes from the first ship light and is set only here; Render changes just
            // the matrices and the view position.
            ambientParam.SetValue(SpacewarGame.Settings.ShipLights[0].Ambient);
            directionalDirectionParam.SetValue(SpacewarGame.Settings.ShipLights[0].DirectionalDirection);
            directionalColorParam.SetValue(SpacewarGame.Settings.ShipLights[0].DirectionalColor);
            pointPositionParam.SetValue(SpacewarGame.Settings.ShipLights[0].PointPosition);
            pointColorParam.SetValue(SpacewarGame.Settings.ShipLights[0].PointColor);
            pointFactorParam.SetValue(SpacewarGame.Settings.ShipLights[0].PointFactor);
        }

        public override void Dispose()
        {
            // Releases the GPU resources that Initialize and its helpers created.
            vertexBuffer.Dispose();
            indexBuffer.Dispose();
            effect.Dispose();
            VertexPositionNormalTextureDeclaration.Dispose();
        }

        /// <summary>
        /// Each triangle's unit normal is added to its three corners and the sums are then
        /// normalized, so large and small faces weigh the same.
        /// </summary>
        protected void CalculateNormals()
        {
            // Every vertex, index i * n + j over all m rows and n columns, is reset before the
            // face normals are summed up.
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    vertexData[currentBuffNumber][i * n + j].Normal = new Vector3(0, 0, 0);
                }
            }

            for( int i = 0 ; i < m - 1 ; i++ )
            {
                for( int j = 0 ; j < n - 1 ; j++ )
                {
                    int index1 = i * n + j;
                    int index2 = i * n + j + 1;
                    int index3 = (i + 1) * n + j;
                    int index4 = (i + 1) * n + j + 1;

                    Vector3 normal = CrossProduct(vertexData[currentBuffNumber][index2].Position - vertexData[currentBuffNumber][index1].Position,
                        vertexData[currentBuffNumber][index3].Position - vertexData[currentBuffNumber][index1].Position);
                    // A degenerate triangle has a zero cross product and is added as zero instead
                    // of being normalized.
                    if (normal.Length() > 0f)
                        normal.Normalize();
                    vertexData[currentBuffNumber][index1].Normal += normal;
                    vertexData[currentBuffNumber][index2].Normal += normal;
                    vertexData[currentBuffNumber][index3].Normal += normal;

                    normal = CrossProduct(vertexData[currentBuffNumber][index2].Position - vertexData[currentBuffNumber][index3].Position,
                        vertexData[currentBuffNumber][index4].Position - vertexData[currentBuffNumber][index3].Position);
                    if (normal.Length() > 0f)
                        normal.Normalize();
                    vertexData[currentBuffNumber][index2].Normal += normal;
                    vertexData[currentBuffNumber][index3].Normal += normal;
                    vertexData[currentBuffNumber][index4].Normal += normal;
                }
            }

            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    vertexData[currentBuffNumber][i * n + j].Normal.Normalize();
                }
            }

            // The upload here means the GPU copy always carries the normals just computed.
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertexData[currentBuffNumber]);
        }

        protected Vector3 CrossProduct(Vector3 v1, Vector3 v2)
        {
            // The right-handed cross product v1 × v2; the order of the arguments decides which
            // side of the ribbon a normal faces.
            return new Vector3(v1.Y * v2.Z - v1.Z * v2.Y, v1.Z * v2.X - v1.X * v2.Z, v1.X * v2.Y - v1.Y * v2.X);
        }

        public override void Render()
        {
            base.Render();
            GraphicsDevice.VertexDeclaration = VertexPositionNormalTextureDeclaration;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            // Culling is off so both faces of the flat ribbon are drawn.
            GraphicsDevice.RenderState.CullMode = CullMode.None;

            worldParam.SetValue(World);
            inverseWorldParam.SetValue(Matrix.Invert(World));
            worldViewProjectionParam.SetValue(World * SpacewarGame.Camera.View * SpacewarGame.Camera.Projection);
            viewPositionParam.SetValue(new Vector4(SpacewarGame.Camera.ViewPosition, 0));
            // Values are committed before Begin so the first pass uses them.
            effect.CommitChanges();

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
                GraphicsDevice.Indices = indexBuffer;
                // Draws the whole grid with the index buffer built once at startup; between frames
                // only the positions and normals change.
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, totalVertices, 0, totalPrimitives);
                pass.End();
            }
            effect.End();
        }

        public Vector3 RotatePointOnZAxis(Vector3 point, float angle)
        {
            // Rotates about the Z axis through the origin, not through position.
            return Vector3.Transform(point, Matrix.CreateRotationZ(angle));
        }
    }
}
