/*
 * Builds a glare image from rawTexture. Render first copies rawTexture into a render target one
 * eighth the window's size using shader pass 2. It then blurs that image four times with pass 1,
 * each result feeding the next, and finishes with pass 0, storing the output in glareTexture.
 * Create must run before Render, because it builds the full-window quad, the effect parameters and
 * the render target that every pass reuses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Spacewar {
  public class LevelForeground : Shape, IDisposable {
    const int xCount = 1;
    const int yCount = 1;
    Effect effect;
    public Texture2D rawTexture;
    public Texture2D glareTexture;
    public Texture2D blureTexture;
    public Texture2D smallTexture;
    public EffectParameter rawTextureParam;
    EffectParameter worldViewProjParam;
    EffectParameter Offset01Param;
    EffectParameter Offset02Param;
    public RenderTarget2D renderTarget;
    public RenderTarget2D renderTargetBig;

    public LevelForeground( Game game ) : base( game ) {
    }

    public override void Create() {
      IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService) GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
      // Six vertices form two triangles, (0,0)-(W,0)-(W,H) and (0,0)-(W,H)-(0,H), where W and H
      // are the preferred window width and height, so each draw of two primitives covers the whole
      // window.
      buffer = new VertexBuffer( graphicsDevice.GraphicsDevice, typeof( VertexPositionColor ), 6, BufferUsage.WriteOnly );
      var vertices = new VertexPositionColor[6];

      vertices[0] = new VertexPositionColor( new Vector3( 0, 0, 0 ), Color.White );
      vertices[1] = new VertexPositionColor( new Vector3( SpacewarGame.preferredWindowWidth, 0, 0 ), Color.White );
      vertices[2] = new VertexPositionColor( new Vector3( SpacewarGame.preferredWindowWidth, SpacewarGame.preferredWindowHeight, 0 ), Color.White );
      vertices[3] = new VertexPositionColor( new Vector3( 0, 0, 0 ), Color.White );
      vertices[4] = new VertexPositionColor( new Vector3( SpacewarGame.preferredWindowWidth, SpacewarGame.preferredWindowHeight, 0 ), Color.White );
      vertices[5] = new VertexPositionColor( new Vector3( 0, SpacewarGame.preferredWindowHeight, 0 ), Color.White );
      buffer.SetData<VertexPositionColor>( vertices );


      // Clone gives this object its own effect instance on this device, so parameter values set
      // here and the Dispose below touch only this copy.
      effect = SpacewarGame.ContentManager.Load<Effect>( SpacewarGame.Settings.MediaPath + @"shaders\glare" ).Clone( graphicsDevice.GraphicsDevice );
      rawTextureParam = effect.Parameters[ "rawTexture" ];
      worldViewProjParam = effect.Parameters[ "WorldViewProj" ];
      Offset01Param = effect.Parameters[ "Offset01" ];
      Offset02Param = effect.Parameters[ "Offset02" ];

      // The target is one eighth of the window in each dimension (a 1280 by 720 window gives 160
      // by 90), with one mip level and the back buffer's format.
      renderTarget = new RenderTarget2D(
                                graphicsDevice.GraphicsDevice,
                                SpacewarGame.preferredWindowWidth / 8, SpacewarGame.preferredWindowHeight / 8,
                                1,
                                graphicsDevice.GraphicsDevice.PresentationParameters.BackBufferFormat
                            );
      vertexDecl = new VertexDeclaration( graphicsDevice.GraphicsDevice, VertexPositionColor.VertexElements );
    }

    public override void Update( TimeSpan time, TimeSpan elapsedTime ) {
      base.Update( time, elapsedTime );
    }

    public override void Render() {
      IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService) GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
      GraphicsDevice gd = graphicsDevice.GraphicsDevice;
      base.Render();
      //Rendering of our full scene to our render target replacing our
      //current rendertarget
      gd.SetRenderTarget( 0, renderTarget );
      // The declaration and stream source stay bound for all three kinds of pass below, which each
      // draw the same two triangles.
      gd.VertexDeclaration = vertexDecl;
      gd.Vertices[ 0 ].SetSource(  buffer, 0, VertexPositionColor.SizeInBytes );
      effect.Begin();
      // Pass 2 samples rawTexture over the full-window quad and writes it into the small render
      // target.
      effect.Techniques[ 0 ].Passes[ 2 ].Begin();
      worldViewProjParam.SetValue( World * SpacewarGame.Camera.View * SpacewarGame.Camera.Projection );
      rawTextureParam.SetValue( rawTexture );
      // CommitChanges is needed because the parameters change after the pass has begun, and the
      // draw would otherwise use stale values.
      effect.CommitChanges();
      gd.DrawPrimitives( PrimitiveType.TriangleList, 0, 2 );
      effect.Techniques[ 0 ].Passes[ 2 ].End();

      //Stopping rendering to our render target
      gd.GetRenderTarget( 0 );
      // Binding null to slot 0 unbinds the small target, which lets GetTexture read what was just
      // drawn into it.
      gd.SetRenderTarget( 0, null );

      smallTexture = renderTarget.GetTexture();

      gd.SetRenderTarget( 0, renderTarget );
      rawTextureParam.SetValue( smallTexture );

      // Four blur iterations run, and each reads the previous result through rawTexture and writes
      // back into the same target.
      for( int i = 1; i <= 4; i++ ) {
        gd.SetRenderTarget( 0, renderTarget );
        // tu and tv are one pixel of the full window in texture coordinates, not one pixel of the
        // small target; with a 1280-wide window and i = 3, the horizontal offset is 3/1280, about
        // 0.0023.
        float tu = 1.0f / SpacewarGame.preferredWindowWidth;
        float tv = 1.0f / SpacewarGame.preferredWindowHeight;
        effect.Techniques[ 0 ].Passes[ 1 ].Begin();
        // Together the two vectors give four diagonal offsets, (+x,+y), (-x,+y), (-x,-y) and
        // (+x,-y), which spread outward as i grows.
        Offset01Param.SetValue( new Vector4( i * tu, i * tv, -i * tu, i * tv ) );
        Offset02Param.SetValue( new Vector4( -i * tu, -i * tv, i * tu, -i * tv ) );
        effect.CommitChanges();
        gd.DrawPrimitives( PrimitiveType.TriangleList, 0, 2 );
        effect.Techniques[ 0 ].Passes[ 1 ].End();

        //Stopping rendering to our render target
        gd.GetRenderTarget( 0 );
        gd.SetRenderTarget( 0, null );

        blureTexture = renderTarget.GetTexture();
      
        gd.SetRenderTarget( 0, renderTarget );
        rawTextureParam.SetValue( blureTexture );
      }
      rawTextureParam.SetValue( blureTexture );


      // The target is still bound from the last loop iteration, so pass 0 reads the fourth blurred
      // image and writes into the small target again.
      effect.Techniques[ 0 ].Passes[ 0 ].Begin();
      worldViewProjParam.SetValue( World * SpacewarGame.Camera.View * SpacewarGame.Camera.Projection );
      effect.CommitChanges();
      gd.DrawPrimitives( PrimitiveType.TriangleList, 0, 2 );
      effect.Techniques[ 0 ].Passes[ 0 ].End();

      //Stopping rendering to our render target
      gd.GetRenderTarget( 0 );
      gd.SetRenderTarget( 0, null );

      glareTexture = renderTarget.GetTexture();

      // End closes the Begin made before pass 2, which spans every pass drawn in this method.
      effect.End();
    }

    /// <summary>
    /// The effect and render target are nulled after release, so a second call skips them before
    /// passing on to the base class.
    /// </summary>
    protected override void Dispose( bool all ) {
      if( effect != null ) {
        effect.Dispose();
        effect = null;
      }
      if( renderTarget != null ) {
        renderTarget.Dispose();
        renderTarget = null;
      }
      base.Dispose( all );
    }

    /// <summary>
    /// With all resources released here, the finalizer has nothing left to do, so it is suppressed.
    /// </summary>
    public override void Dispose() {
      Dispose( true );
      GC.SuppressFinalize( this );
    }
  }
}
