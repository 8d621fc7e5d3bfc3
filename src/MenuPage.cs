using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// One page of the title menu: a title, the options below it and an optional background
    /// texture. Up and Down move the highlight, A opens the highlighted option's dialog and B goes
    /// back to the parent page.
    /// </summary>
    public class MenuPage
    {
        private string title;
        private Dialogs page;
        public Dialogs parentDialog;
        private Texture2D texture;
        private SpriteBatch batch;
        private List<DialogOption> options = new List<DialogOption>();
        private int selected;

        public MenuPage(Game game, string title, Dialogs page, Dialogs parentDialog)
            : this(game, title, page, parentDialog, null)
        {
        }

        public MenuPage(Game game, string title, Dialogs page, Dialogs parentDialog, string textureName)
        {
            this.title = title;
            this.page = page;
            this.parentDialog = parentDialog;
            if (textureName != null)
            {
                texture = SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + textureName);
            }
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            batch = new SpriteBatch(graphicsService.GraphicsDevice);
        }

        public void AddMenuOption(DialogOption option)
        {
            options.Add(option);
        }

        /// <summary>
        /// Removing an option the page does not hold, or null, changes nothing. The highlight stays
        /// on the same option, or on the one that takes the removed one's place.
        /// </summary>
        public void RemoveMenuOption(DialogOption option)
        {
            int index = options.IndexOf(option);
            if (index < 0)
                return;
            options.RemoveAt(index);
            if (selected > index || (selected == options.Count && selected > 0))
                selected--;
        }

        public void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            for (int i = 0; i < 4; i++)
            {
                XInputHelper.XInputGamePad pad = XInputHelper.GamePads[i];
                if (pad.UpPressed && selected > 0)
                {
                    selected--;
                }
                else if (pad.DownPressed && selected < options.Count - 1)
                {
                    selected++;
                }
                else if (pad.APressed && options.Count > 0)
                {
                    Sound.PlayCue(Sounds.MenuOK);
                    Open(options[selected].dialog, time);
                    return;
                }
                else if (pad.BPressed && parentDialog != page)
                {
                    Sound.PlayCue(Sounds.MenuCancel);
                    Open(parentDialog, time);
                    return;
                }
            }
        }

        private void Open(Dialogs dialog, TimeSpan time)
        {
            TitleScreen.oldDialog = page;
            TitleScreen.currentDialog = dialog;
            TitleScreen.selectTime = time;
        }

        /// <summary>
        /// Draws the page shifted sideways by offset times the window width.
        /// </summary>
        public void Render(float offset)
        {
            int width = SpacewarGame.preferredWindowWidth;
            int height = SpacewarGame.preferredWindowHeight;
            float x = offset * width;

            if (texture != null)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend);
                batch.Draw(texture, new Rectangle((int)x, 0, width, height), Color.White);
                batch.End();
            }

            Font.Begin();
            if (title.Length > 0)
            {
                Font.Draw(FontStyle.Hobo, x + width * 470 / 1280, height * 300 / 720, title, new Vector4(1, 1, 1, 1), 0.5f);
            }
            for (int i = 0; i < options.Count; i++)
            {
                Vector4 color = i == selected ? new Vector4(1, 1, 0, 1) : new Vector4(1, 1, 1, 1);
                Font.Draw(FontStyle.Hobo, x + width * 490 / 1280, height * (370 + 50 * i) / 720, options[i].text, color, 0.4f);
            }
            Font.End();
        }
    }
}
