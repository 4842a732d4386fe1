using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GemChase
{
    /// <summary>
    /// Ein Element des IntroScreens, das eine Grafik ein- und ausblendet und bewegt.
    /// </summary>
    internal class IntroItem
    {
        /// <summary>
        /// Eine Referenz auf den IntroScreen.
        /// </summary>
        private IntroScreen owner;
        /// <summary>
        /// Eine Grafik, die während der Einführung angezeigt wird.
        /// </summary>
        private Texture2D pic;
        /// <summary>
        /// Farbe, in der die Grafik dargestellt wird.
        /// </summary>
        private Color color = Color.White;
        /// <summary>
        /// Aktuelle Position der Grafik
        /// </summary>
        private Vector2 pos = Vector2.Zero;
        /// <summary>
        /// Startposition der Grafik.
        /// </summary>
        private Vector2 StartPos = Vector2.Zero;
        /// <summary>
        /// Zielposition der Grafik
        /// </summary>
        private Vector2 DestPos = Vector2.Zero;
        /// <summary>
        /// Ab welchem Zeitpunkt die Grafik angezeigt werden soll.
        /// </summary>
        private float ShowUpTime;
        /// <summary>
        /// Ab welchem Zeitpunkt die Anzeige sich ausfaden soll.
        /// </summary>
        private float VanishTime;
        /// <summary>
        /// Wie schnell die Grafik bewegt werden soll.
        /// </summary>
        private float Speed;
        /// <summary>
        /// Skalierung, Skalierungsgeschwindigkeit und Rotation der Grafik.
        /// </summary>
        private float Scale, ScaleSpeed, Rotation;
        /// <summary>
        /// Richtung des Fadens: 0 keine, 1 einblenden, 2 ausblenden.
        /// </summary>
        private byte FadeDir;
        /// <summary>
        /// Für den Alpha-Wert des Backbuffers.
        /// </summary>
        private float FadeAlpha;
        /// <summary>
        /// Konstruktor für die IntroItems.
        /// </summary>
        /// <param name="Owner">Eine Referenz auf den eigentlichen Besitzer, den IntroScreen.</param>
        /// <param name="picture">Die Grafik, die angezeigt werden soll.</param>
        /// <param name="showuptime">Zeitpunkt, wann es losgehen soll.</param>
        /// <param name="vanishtime">Zeitpunkt des Ausfadens.</param>
        /// <param name="startPos">Startposition der Grafik.</param>
        /// <param name="endPos">Endposition der Grafik.</param>
        /// <param name="speed">Geschwindigkeit der Grafik.</param>
        public IntroItem(IntroScreen Owner, Texture2D picture, float showuptime, float vanishtime, Vector2 startPos, Vector2 endPos, float speed, float scale, float scalespeed, float rotation)
        {
            owner = Owner;
            pic = picture;
            ShowUpTime = showuptime;
            VanishTime = vanishtime;
            StartPos = startPos;
            DestPos = endPos;
            Speed = speed;
            pos = StartPos;
            Scale = scale;
            ScaleSpeed = scalespeed;
            Rotation = rotation;
        }
        /// <summary>
        /// Wird bei jedem Spielzyklus aufgerufen und bewegt die Grafik entlang der Spielzeit.
        /// </summary>
        /// <param name="time">Gesamte Spieldauer.</param>
        public void Update(GameTime gameTime, double time)
        {
            int delta = gameTime.ElapsedGameTime.Milliseconds;
            if (time > ShowUpTime)
            {
                // While past ShowUpTime this resets FadeDir to 1 on every call, so after the fade
                // in reaches 255 it restarts fading each frame. That has no visible effect, since
                // the alpha stays clamped at 255.
                if (FadeDir != 1)
                    FadeDir = 1;
                // SmoothStep is applied to the current position, not the start position, so
                // movement eases out. The amount per frame is Speed times the frame time, so Speed
                // * delta must stay at or below 1.
                pos = Vector2.SmoothStep(pos, DestPos, Speed * delta);
                Scale += ScaleSpeed * delta;
            }
            // Tested after the show-up check, so once past VanishTime the fade out always wins.
            if (time > VanishTime)
            {
                if (FadeDir != 2)
                    FadeDir = 2;
            }
            switch (FadeDir)
            {
                case 0:
                    break;
                case 1:
                    {
                        //Fade to 255
                        FadeAlpha += 0.3f * delta;
                        if(FadeAlpha>=255)
                        {
                            FadeAlpha = 255.0f;
                            FadeDir = 0;
                        }
                    }
                    break;
                case 2:
                    {
                        //fade to 0
                        FadeAlpha -= 0.3f * delta;
                        if(FadeAlpha<=0)
                        {
                            FadeAlpha = 0.0f;
                            FadeDir = 0;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Zeichnet die Grafik im IntroScreen, sofern deren Alpha-Wert größer 0 ist.
        /// </summary>
        public void Draw(SpriteBatch spritebatch)
        {
            // The alpha lies in 0 to 255 before the cast, because both fade directions clamp
            // it.
            if (FadeAlpha > 0)
            {
                // Unrotated pictures are placed by their top left corner, while rotated ones use
                // the picture centre as origin, so pos means a different point in each case.
                if(Rotation==0)
                spritebatch.Draw(pic, pos,null,new Color(255,255,255,(int)FadeAlpha),0.0f,Vector2.Zero,Scale,SpriteEffects.None,0);
                else
                    spritebatch.Draw(pic, pos, null, new Color(255, 255, 255, (int)FadeAlpha), Rotation, new Vector2(pic.Width / 2, pic.Height / 2), Scale, SpriteEffects.None, 0);
            }
        }
    }
}
