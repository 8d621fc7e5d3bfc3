/*
 * Runs the title menu. The constructor builds one MenuPage per dialog and stores each in a list at
 * the index of its Dialogs value. Each frame, Update reads the static currentDialog: command
 * values such as C_BUY or C_EXIT trigger an action and are reset to MAIN, while other values
 * forward the update to that page. Render uses currentDialog, oldDialog and selectTime to slide
 * the new page in and the old one out over half a second. Keymap is a separate small lookup from
 * gamepad buttons to keyboard keys.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Spacewar {
  /// <summary>
  /// Maps each GamePadKeys value to a list that always holds exactly one key.
  /// </summary>
  internal class Keymap {
    private Dictionary<GamePadKeys, List<Keys>> bindings;

    public Keymap() {
      bindings = new Dictionary<GamePadKeys, List<Keys>>();
    }

    /// <summary>
    /// Adding a key for a button that is already bound replaces the old binding instead of adding a
    /// second key.
    /// </summary>
    public void Add( GamePadKeys gk, Keys k ) {
      var l = new List<Keys>();
      l.Add( k );
      if( bindings.ContainsKey( gk ) ) {
        bindings.Remove( gk );
        bindings.Add( gk, l );
      }
      else {
        bindings.Add( gk, l );
      }
    }

    /// <summary>
    /// Returns the single bound key, and the dictionary indexer throws KeyNotFoundException for a
    /// button that was never added.
    /// </summary>
    public Keys Get( GamePadKeys gk ) {
      return bindings[gk][0];
    }
  }

  public class TitleScreen : FullScreenSplash {
    private MenuPage mainMenu;
    private MenuPage quitMenu;
    private MenuPage infoMenu;
    private MenuPage loadingMenu;
    private MenuPage notImplementedMenu;
    private MenuPage signinMenu;
    /// <summary>
    /// Set only when the game starts in trial mode, and null otherwise.
    /// </summary>
    public DialogOption purchaseDialog;

    /// <summary>
    /// Starts true, so no marketplace opens by itself; the sign-in command sets it false, which
    /// makes the next Update with a signed-in gamer open the marketplace once.
    /// </summary>
    private bool haveShownMarketplace = true;

    /// <summary>
    /// These are static, so they outlive any one TitleScreen, and Render compares them to animate
    /// the page change.
    /// </summary>
    public static Dialogs currentDialog = Dialogs.MAIN;
    public static Dialogs oldDialog = Dialogs.MAIN;
    public static TimeSpan selectTime = TimeSpan.Zero;

    public TimeSpan time;

    public List<MenuPage> menu;

    private Cue menuMusic;

    public TitleScreen( Game game )
      : base( game, "textures\\MaxTheFrogTitel", TimeSpan.Zero, GameState.PlayEvolved ) {

      mainMenu = new MenuPage( game, "MAIN MENU", Dialogs.MAIN, Dialogs.MAIN );
      mainMenu.AddMenuOption( new DialogOption( "PLAY GAME", Dialogs.C_SINGLEPLAYER ) );
      if( Guide.IsTrialMode ) {
        purchaseDialog = new DialogOption( "UNLOCK GAME", Dialogs.C_BUY );
        mainMenu.AddMenuOption( purchaseDialog );
      }
      mainMenu.AddMenuOption( new DialogOption( "INFO", Dialogs.INFO ) );
      mainMenu.AddMenuOption( new DialogOption( "QUIT", Dialogs.QUIT ) );

      infoMenu = new MenuPage( game, "", Dialogs.INFO, Dialogs.MAIN, @"textures\info_screen2" );
      loadingMenu = new MenuPage( game, "LOADING", Dialogs.C_SINGLEPLAYER, Dialogs.MAIN );
      notImplementedMenu = new MenuPage( game, "NOT IMPLEMENTED", Dialogs.NOTIMPLEMENTED, Dialogs.MAIN );

      signinMenu = new MenuPage( game, "LIVE PROFILE NEEDED", Dialogs.SIGNIN, Dialogs.MAIN );
      signinMenu.AddMenuOption( new DialogOption( "OK", Dialogs.C_SIGNIN ) );

      quitMenu = new MenuPage( game, "REALLY QUIT?", Dialogs.QUIT, Dialogs.MAIN );
      quitMenu.AddMenuOption( new DialogOption( "NO", Dialogs.MAIN ) );
      quitMenu.AddMenuOption( new DialogOption( "YES", Dialogs.C_EXIT ) );

      // Insert puts each page at its enum index only while the indexes arrive in ascending order
      // with no gaps; an index greater than Count throws, and a smaller one shifts the pages
      // already inserted.
      menu = new List<MenuPage>();
      menu.Insert( (int) Dialogs.MAIN, mainMenu );
      menu.Insert( (int) Dialogs.INFO, infoMenu );
      menu.Insert( (int) Dialogs.QUIT, quitMenu );
      menu.Insert( (int) Dialogs.NOTIMPLEMENTED, notImplementedMenu );
      menu.Insert( (int) Dialogs.SIGNIN, signinMenu );
      menu.Insert( (int) Dialogs.C_SINGLEPLAYER, loadingMenu );

      // Music starts as soon as the screen is built, and Silence stops it when gameplay begins.
      menuMusic = Sound.Play( Sounds.GameMusic );
    }

    public void Silence() {
      Sound.Stop( menuMusic );
    }

    public override GameState Update( TimeSpan time, TimeSpan elapsedTime ) {
      this.time = time;

      if( !haveShownMarketplace ) {

        // The marketplace is opened for the lowest-numbered signed-in player, and the flag is set
        // only once a call has been made.
        if( SignedInGamer.SignedInGamers[ PlayerIndex.One ] != null
              || SignedInGamer.SignedInGamers[ PlayerIndex.Two ] != null
                || SignedInGamer.SignedInGamers[ PlayerIndex.Three ] != null
                  || SignedInGamer.SignedInGamers[ PlayerIndex.Four ] != null ) {

          try {
            if( SignedInGamer.SignedInGamers[ PlayerIndex.One ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.One );
              haveShownMarketplace = true;
            }
            else if( SignedInGamer.SignedInGamers[ PlayerIndex.Two ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.Two );
              haveShownMarketplace = true;
            }
            else if( SignedInGamer.SignedInGamers[ PlayerIndex.Three ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.Three );
              haveShownMarketplace = true;
            }
            else if( SignedInGamer.SignedInGamers[ PlayerIndex.Four ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.Four );
              haveShownMarketplace = true;
            }
          }
          catch( GamerPrivilegeException ) {
            // You were not signed on 
          }
        }
      }

      // Once the game is no longer a trial, the unlock option is taken off the main menu, and this
      // check runs every frame.
      if( !Guide.IsTrialMode ) {
        mainMenu.RemoveMenuOption( purchaseDialog );
      }

      // Each command branch records selectTime to restart the slide animation and resets
      // currentDialog, so the command runs only once.
      if( currentDialog == Dialogs.C_SINGLEPLAYER ) {
        selectTime = time;
        oldDialog = Dialogs.C_SINGLEPLAYER;

        currentDialog = Dialogs.MAIN;
        haveShownMarketplace = true;
        Silence();
        return GameState.PlayEvolved;
      }
      else if( currentDialog == Dialogs.C_BUY ) {
        selectTime = time;

        // If nobody is signed in, or the marketplace call throws GamerPrivilegeException, the
        // signin page is shown instead.
        if( SignedInGamer.SignedInGamers[ PlayerIndex.One ] != null
              || SignedInGamer.SignedInGamers[ PlayerIndex.Two ] != null
                || SignedInGamer.SignedInGamers[ PlayerIndex.Three ] != null
                  || SignedInGamer.SignedInGamers[ PlayerIndex.Four ] != null ) {

          try {
            if( SignedInGamer.SignedInGamers[ PlayerIndex.One ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.One );
            }
            else if( SignedInGamer.SignedInGamers[ PlayerIndex.Two ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.Two );
            }
            else if( SignedInGamer.SignedInGamers[ PlayerIndex.Three ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.Three );
            }
            else if( SignedInGamer.SignedInGamers[ PlayerIndex.Four ] != null ) {
              Guide.ShowMarketplace( PlayerIndex.Four );
            }
            haveShownMarketplace = true;
            oldDialog = Dialogs.MAIN;
            currentDialog = Dialogs.MAIN;
          }
          catch( GamerPrivilegeException ) {
            oldDialog = Dialogs.MAIN;
            currentDialog = Dialogs.SIGNIN;
          }
        }
        else {
          oldDialog = Dialogs.MAIN;
          currentDialog = Dialogs.SIGNIN;
        }

        return GameState.None;
      }
      else if( currentDialog == Dialogs.C_SIGNIN ) {
        selectTime = time;

        // Opens the sign-in guide with one pane for online profiles only, then clears the flag so
        // the marketplace opens after someone signs in.
        Guide.ShowSignIn( 1, true );
        haveShownMarketplace = false;
        oldDialog = Dialogs.SIGNIN;
        currentDialog = Dialogs.MAIN;
        return GameState.None;
      }
      else if( currentDialog == Dialogs.C_EXIT ) {
        selectTime = time;
        oldDialog = Dialogs.C_EXIT;
        currentDialog = Dialogs.MAIN;
        return GameState.Exit;
      }
      else {
        // Only non-command dialogs reach this point, and each of them indexes a page in menu.
        menu[(int) currentDialog].Update( time, elapsedTime );
      }

      return GameState.None;
    }

    public override void Render() {
      base.Render();
      IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService) game.Services.GetService( typeof( IGraphicsDeviceService ) );
      GraphicsDevice gameDevice = graphicsDevice.GraphicsDevice;

      // Depth writes are turned off so the sprites drawn in this batch leave the depth buffer
      // unchanged.
      SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );

      gameDevice.RenderState.DepthBufferWriteEnable = false;

      float offset;
      // deltat is twice the seconds since the last selection, so the slide lasts half a second; at
      // 0.25 s, deltat is 0.5, time02 is sin(π/4), about 0.707, and offset is about 0.293.
      float deltat = 2 * (float) ( time - selectTime ).Ticks / TimeSpan.TicksPerSecond;
      float time02;
      if( deltat >= 1.0f ) {
        offset = 0;
        time02 = 1;
      }
      else {
        time02 = (float) Math.Sin( deltat * MathHelper.PiOver2 );
        offset = 1 - time02;
      }

      // When exiting, or when the old page's parent is the current page (going back), the incoming
      // page's offset is negated; otherwise the outgoing page's time02 is negated, so pages slide
      // in the opposite direction. The C_EXIT test comes first and short-circuits, so oldDialog's
      // page is never looked up in that case.
      if( oldDialog == Dialogs.C_EXIT
            || menu[ (int) oldDialog ].parentDialog == currentDialog ) {
        offset *= -1;
      }
      else {
        time02 *= -1;
      }

      // The loading page is drawn fixed at offset 0, and command values that have no page are
      // never drawn.
      if( currentDialog == Dialogs.C_SINGLEPLAYER ) {
        menu[ (int)currentDialog ].Render( 0 );
      }
      else if( currentDialog != Dialogs.C_BUY
                && currentDialog != Dialogs.C_EXIT
                && currentDialog != Dialogs.C_SIGNIN ) {
        menu[ (int)currentDialog ].Render( offset );
      }

      // The outgoing page is drawn only while the slide is unfinished, when |time02| is below 1,
      // and only when neither dialog is a command or loading state for which it would not make
      // sense.
      if( Math.Abs( time02 ) < 1.0f
            && oldDialog != Dialogs.C_BUY
              && oldDialog != Dialogs.C_EXIT
                && currentDialog != Dialogs.C_SINGLEPLAYER
                  && currentDialog != Dialogs.C_SIGNIN ) {
        menu[ (int) oldDialog ].Render( time02 );
      }

      SpriteBatch.End();
    }

    public override void OnCreateDevice() {
      base.OnCreateDevice();
    }
  }
}
